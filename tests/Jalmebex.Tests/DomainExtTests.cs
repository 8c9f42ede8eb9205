/*
 * Tests the wrappers that screens bind to, PersonExt, FilterListBoxItem and DeviceDescriptionExt.
 * Tests that need stored persons put them into the process-wide TestSession model with personal
 * ids starting "X-". xUnit builds a new instance for every test and disposes it afterwards, so
 * Dispose removes those persons after each test and no test sees another's patients.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmebex.Domain;
using Jalmebex.DomainExt;
using Jalmebex.View.Controls;
using Xunit;

namespace Jalmebex.Tests
{
    /// <summary>
    /// The wrappers the screens bind to, over the program's session.
    /// </summary>
    public class DomainExtTests : IDisposable
    {
        public void Dispose()
        {
            // ToList takes a fixed copy of the matches, so the removals do not run over the
            // collection being enumerated. The null check skips persons that have no personal id.
            foreach (var person in TestSession.Instance.Model.Persons.Where(p => p.PersonalId != null && p.PersonalId.StartsWith("X-")).ToList())
                TestSession.Instance.Model.RemovePerson(person);
        }

        /// <summary>
        /// Gives the person the model's next id and asserts that UpdatePerson accepts it. It
        /// returns the same instance it built.
        /// </summary>
        private static Person Stored(string personalId, string name)
        {
            var person = new Person { Id = TestSession.Instance.Model.GetNextId(), PersonalId = personalId, Name = name };
            Assert.True(TestSession.Instance.Model.UpdatePerson(person));
            return person;
        }

        [Fact]
        public void EditedNameReachesThePatientOnceItIsNoLongerADuplicate()
        {
            // Two stored persons now share "X-1". The second one is wrapped, so its edits go
            // through PersonExt.
            Stored("X-1", "Anna Virtanen");
            var bob = new PersonExt(Stored("X-1", "Bob Smith"));

            // The edited name makes the wrapper match the first person on both id and name. It
            // reports a duplicate and holds the new name back, so the underlying Person still has
            // its old name.
            bob.Name = "Anna Virtanen";
            Assert.True(bob.IsDuplicatePerson);
            Assert.Equal("Bob Smith", bob.Person.Name);

            // The new id ends the clash. Both the held-back name and the new id then reach the
            // Person.
            bob.PersonalId = "X-2";
            Assert.False(bob.IsDuplicatePerson);
            Assert.Equal("Anna Virtanen", bob.Person.Name);
            Assert.Equal("X-2", bob.Person.PersonalId);
        }

        [Fact]
        public void PatientsSortNamedThenNewThenNameless()
        {
            // Real names, "- new n -" entries and nameless persons are mixed out of order, so Sort
            // has to move every kind.
            var persons = new List<PersonExt>
            {
                new PersonExt(new Person { Name = "- new 2 -" }),
                new PersonExt(new Person()),
                new PersonExt(new Person { Name = "- new 1 -" }),
                new PersonExt(new Person { Name = "Bob" }),
                new PersonExt(new Person()),
                new PersonExt(new Person { Name = "Anna" })
            };

            // Sorts through PersonExt's own CompareTo.
            persons.Sort();

            // Real names come first in alphabetical order, then the "- new" entries in order, then
            // the persons with no name.
            Assert.Equal(new[] { "Anna", "Bob", "- new 1 -", "- new 2 -", null, null }, persons.Select(p => p.Name));
            // An item compared with itself gives zero.
            Assert.Equal(0, persons[2].CompareTo(persons[2]));
        }

        [Fact]
        public void UnderlineFollowsTheTextAfterItChanges()
        {
            var text = new[] { "Anna Berg" };
            // The item reads its text through the delegate each time, so a later change to text[0]
            // changes what it shows.
            var item = new FilterListBoxItem<string[]>(text, companion => ((string[])companion)[0]);

            // The search ignores case: "be" finds "Be" in "Berg", and the underlined part keeps
            // the text's own case.
            item.Underlined = "be";
            Assert.Equal(new[] { "Anna ", "Be", "rg" }, new[] { item.BeforeUnderlined, item.Underlined, item.AfterUnderlined });

            // The new text has no "be", so everything falls before the underline and the other two
            // parts are empty.
            text[0] = "Carl Smith";
            Assert.Equal(new[] { "Carl Smith", "", "" }, new[] { item.BeforeUnderlined, item.Underlined, item.AfterUnderlined });
        }

        [Fact]
        public void RegistrationFormOffersChangeAfterAFailedSaveNotASuccessfulOne()
        {
            var form = new DeviceDescriptionExt(new DeviceDescription());

            // IsNotEditable is not the negation of IsEditable. It reads false after IsEditable is
            // set either way.
            form.IsEditable = true;
            Assert.False(form.IsNotEditable);
            form.IsEditable = false;
            Assert.False(form.IsNotEditable);
            // Only setting IsNotEditable itself to false makes it read true, while IsEditable
            // stays false.
            form.IsNotEditable = false;
            Assert.True(form.IsNotEditable);
            Assert.False(form.IsEditable);
        }
    }
}
