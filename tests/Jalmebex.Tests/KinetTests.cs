/*
 * Tests Kinet's functional containers. It covers Option, the immutable cons List with its folds
 * and monoids, ListBuffer, DList, integer ranges, Stream and Show. Every assertion builds values
 * with the library's own operators, so the tests also pin down how those operators group.
 */
using System.Linq;
using System.Text;
using Kinet;
using Xunit;

namespace Jalmebex.Tests
{
    public class KinetTests
    {
        [Fact]
        public void OptionHoldsAtMostOneValue()
        {
            // Option over a nullable float, so FirstOrDefault on an empty option can give null.
            var some = Option<float?>.Some(12.5f);
            var empty = Option<float?>.Empty;

            Assert.True(some.IsNotEmpty);
            Assert.True(empty.IsEmpty);
            Assert.Equal(12.5f, some.FirstOrDefault());
            Assert.Null(empty.FirstOrDefault());
            Assert.Equal("12.5", some.Fold(v => v.Value.ToString(System.Globalization.CultureInfo.InvariantCulture), () => "none"));
            Assert.Equal("none", empty.Fold(v => "some", () => "none"));
            Assert.Equal(3f, empty.ValueOr(() => 3f));
            // Where empties an option whose value fails the predicate; 12.5 is not above 20.
            Assert.True(some.Where(v => v > 20).IsEmpty);
            Assert.Equal(12.5f, empty.OrElse(() => some).Value);
            // Reading Value on an empty option throws a plain Exception. ValueErr throws the same
            // type with the given message.
            Assert.Throws<System.Exception>(() => empty.Value);
            Assert.Equal("boom", Assert.Throws<System.Exception>(() => empty.ValueErr("boom")).Message);
        }

        [Fact]
        public void ListKeepsOrderAcrossConsAppendAndFolds()
        {
            // Element + list conses at the front, so 1 + (2 + Empty) is [1, 2]. To builds the
            // range 3, 4 with both ends included.
            var xs = 1 + (2 + List<int>.Empty);
            var ys = 3.To(4);

            // List + list appends.
            Assert.Equal(new[] { 1, 2, 3, 4 }, (xs + ys).ToArray());
            // The left fold starts from "0": ("0"-1) comes first, then that result with 2.
            Assert.Equal("((0-1)-2)", xs.FoldLeft((b, a) => "(" + b + "-" + a + ")", "0"));
            // The right fold takes 2 with "0" first, then 1 with "2(0)".
            Assert.Equal("1(2(0))", xs.FoldRight((a, b) => a + "(" + b + ")", "0"));
            Assert.Equal(new[] { 10, 20 }, xs.Select(a => a * 10).ToArray());
            // Each element maps to a two-element list [a, a], and the results are joined in order.
            Assert.Equal(new[] { 1, 1, 2, 2 }, xs.SelectMany(a => a + (a + List<int>.Empty)).ToArray());
            // (ys + Empty).Head gives back ys. From left to right, xs + ys first appends to
            // [1..4]. That list is then consed onto an empty list of lists, so SumLeft folds one
            // element.
            Assert.Equal(new[] { 1, 2, 3, 4 }, Monoids.List<int>().SumLeft(xs + (ys + List<List<int>>.Empty).Head + List<List<int>>.Empty).ToArray());
            Assert.True(List<int>.Empty.SafeHead.IsEmpty);
            // SafeTail of [1, 2] holds [2].
            Assert.Equal(2, xs.SafeTail.Value.Head);
            // StringBuilders cons like any other element. The StringBuilder monoid joins them to
            // "ab", and its Zero is an empty builder.
            var builders = new StringBuilder("a") + (new StringBuilder("b") + List<StringBuilder>.Empty);
            Assert.Equal("ab", Monoids.StringBuilder.SumLeft(builders).ToString());
            Assert.Equal("", Monoids.StringBuilder.Zero.ToString());
        }

        [Fact]
        public void ListBufferDoesNotChangeAListItHandedOut()
        {
            // Snoc adds at the end, and the calls chain.
            var buffer = ListBuffer<int>.Empty().Snoc(1).Snoc(2);
            var first = buffer.ToList();
            // This Snoc comes after the ToList above. The list handed out must keep only 1 and 2.
            buffer.Snoc(3);

            Assert.Equal(new[] { 1, 2 }, first.ToArray());
            Assert.Equal(new[] { 1, 2, 3 }, buffer.ToList().ToArray());
        }

        [Fact]
        public void DListAppendsAtBothEnds()
        {
            // 0 + DList prepends, + 1 appends and * joins two DLists, giving 0, 1, 2.
            var d = (0 + DList<int>.Empty + 1) * (DList<int>.Empty + 2);

            Assert.Equal(new[] { 0, 1, 2 }, d.ToArray());
            // Tail drops only the first element.
            Assert.Equal(new[] { 1, 2 }, d.Tail.ToArray());
        }

        [Fact]
        public void RangeStepsUpToTheBoundAndStreamFoldsLeft()
        {
            // From 1 in steps of 2, the 7 would pass the bound 6, so the range stops at 5.
            Assert.Equal(new[] { 1, 3, 5 }, Enumerators.Int.Range(1, 6, 2).ToArray());
            // A negative step counts down. The bound 3 is reached exactly and is included.
            Assert.Equal(new[] { 5, 4, 3 }, Enumerators.Int.Range(5, 3, -1).ToArray());
            var s = Stream<int>.stream(1, 2, 3);
            // Length and Reverse work on a stream made from fixed values.
            Assert.Equal(3, s.Length);
            Assert.Equal(new[] { 3, 2, 1 }, s.Reverse().ToArray());
            // Both repeats are endless, so ZipWith must stay lazy until Take(2) limits it.
            Assert.Equal(new[] { 3, 3 }, 1.StreamRepeat().ZipWith(2.StreamRepeat(), (a, b) => a + b).Take(2).ToArray());
        }

        [Fact]
        public void ShowWritesEnumerablesInBrackets()
        {
            // Show produces characters, which are joined into a string. Elements are separated by
            // commas without spaces.
            Assert.Equal("[1,2,3]", new string(Shows.IEnumerableInt.As(new[] { 1, 2, 3 }).ToArray()));
            // An empty sequence still gets its brackets.
            Assert.Equal("[]", new string(Shows.IEnumerableInt.As(new int[0]).ToArray()));
        }
    }
}
