using System;
using System.Collections;
using System.Collections.Generic;

namespace Kinet {
  /// <summary>
  /// An immutable cons list. The one exception is UnsafeTailUpdate, which ListBuffer uses to
  /// append to the last cell of a list it has not handed out.
  /// </summary>
  public sealed class List<A> : IEnumerable<A> {
    private static readonly List<A> empty = new List<A>(false, default(A), null);

    private readonly bool nonEmpty;
    private readonly A head;
    private List<A> tail;

    private List(bool nonEmpty, A head, List<A> tail) {
      this.nonEmpty = nonEmpty;
      this.head = head;
      this.tail = tail;
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public IEnumerator<A> GetEnumerator() {
      for (var x = this; x.nonEmpty; x = x.tail)
        yield return x.head;
    }

    public bool IsEmpty { get { return !nonEmpty; } }
    public bool IsNotEmpty { get { return nonEmpty; } }

    public A Head { get { return SafeHead.ValueErr("Head on empty List"); } }
    public List<A> Tail { get { return SafeTail.ValueErr("Tail on empty List"); } }

    public Option<A> SafeHead { get { return nonEmpty ? Option<A>.Some(head) : Option<A>.Empty; } }
    public Option<List<A>> SafeTail { get { return nonEmpty ? Option<List<A>>.Some(tail) : Option<List<A>>.Empty; } }

    public void UnsafeTailUpdate(List<A> tail) {
      this.tail = tail;
    }

    public B FoldLeft<B>(Func<B, A, B> f, B z) {
      var b = z;
      for (var x = this; x.nonEmpty; x = x.tail)
        b = f(b, x.head);
      return b;
    }

    public B FoldRight<B>(Func<A, B, B> f, B z) {
      // Folds the reversed list from the left, so long lists don't deepen the stack.
      return FoldLeft((r, a) => a + r, Empty).FoldLeft((b, a) => f(a, b), z);
    }

    public List<B> Select<B>(Func<A, B> f) {
      var b = ListBuffer<B>.Empty();
      foreach (var a in this)
        b.Snoc(f(a));
      return b.ToList();
    }

    public List<B> SelectMany<B>(Func<A, List<B>> f) {
      var b = ListBuffer<B>.Empty();
      foreach (var a in this)
        b.Append(f(a));
      return b.ToList();
    }

    public DList<A> ToDList {
      get {
        return DList<A>.dlist((z) => this + z);
      }
    }

    public static List<A> Empty { get { return empty; } }

    public static List<A> Cons(A head, List<A> tail) {
      return new List<A>(true, head, tail);
    }

    public static List<A> operator +(A head, List<A> tail) {
      return Cons(head, tail);
    }

    /// <summary>
    /// x's elements come first, then y's; y is shared, not copied.
    /// </summary>
    public static List<A> operator +(List<A> x, List<A> y) {
      return x.FoldRight((a, b) => a + b, y);
    }
  }
}
