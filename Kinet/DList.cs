/*
 * Represents a list as a function that puts its own elements in front of whatever list it is
 * handed. Joining two DLists is then just function composition, with no copying until ToList runs
 * the function on an empty list. Each operator wraps new closures around earlier ones, and every
 * read (IsEmpty, Head, Tail, enumeration) rebuilds the whole list first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Kinet {
  public struct DList<A> : IEnumerable<A> {
    /// <summary>
    /// The stored function; passing List&lt;A&gt;.Empty to it yields this DList's contents.
    /// </summary>
    private readonly Func<List<A>, List<A>> f;
    private DList(Func<List<A>, List<A>> f) {
      this.f = f;
    }

    IEnumerator<A> IEnumerable<A>.GetEnumerator() { return Enumerate(); }
    IEnumerator IEnumerable.GetEnumerator() { return Enumerate(); }

    public List<A> Apply(List<A> a) {
      return f(a);
    }

    public bool IsEmpty { get { return ToList.IsEmpty; } }

    public A Head { get { return SafeHead.ValueErr("Head on empty DList"); } }

    public DList<A> Tail { get { return SafeTail.ValueErr("Tail on empty DList"); } }

    public Option<A> SafeHead { get { return ToList.SafeHead; } }

    public Option<DList<A>> SafeTail {
      get {
        return ToList.SafeTail.Select((k) => k.ToDList);
      }
    }

    public List<A> ToList { get { return Apply(List<A>.Empty); } }

    private IEnumerator<A> Enumerate() {
      return ToList.GetEnumerator();
    }

#region Functions

    public static DList<A> dlist(Func<List<A>, List<A>> f) {
      return new DList<A>(f);
    }

    public static DList<A> Empty { get { return dlist((z) => z); } }

    public static DList<A> operator +(A x, DList<A> y) {
      return dlist((z) => x + y.Apply(z));
    }

    public static DList<A> operator +(DList<A> x, A y) {
      return dlist((z) => x.Apply(y + z));
    }

    /// <summary>
    /// Composes so x's elements come before y's: applying to z runs y on z first, then x on that
    /// result.
    /// </summary>
    public static DList<A> operator *(DList<A> x, DList<A> y) {
      return dlist((z) => x.Apply(y.Apply(z)));
    }

#endregion
  }
}
