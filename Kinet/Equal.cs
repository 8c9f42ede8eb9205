/*
 * Wraps an equality predicate as a value; Comap reuses it on another type by comparing
 * projections, so Equals.Int comapped through string length treats "ab" and "cd" as equal.
 */
using System;

namespace Kinet {
  public struct Equal<A> {
    readonly Func<A, A, bool> f;

    public Equal(Func<A, A, bool> f) {
      this.f = f;
    }

    public Func<A, A, bool> Eq { get { return f; } }

    public bool Apply(A a1, A a2) {
      return f(a1, a2);
    }

    public Equal<B> Comap<B>(Func<B, A> g) {
      // Copied because a lambda inside a struct cannot capture this.
      var t = this;
      return Equal<B>.equal((x, y) => t.Apply(g(x), g(y)));
    }

#region Functions

    public static Equal<A> equal(Func<A, A, bool> f) {
      return new Equal<A>(f);
    }

#endregion
  }
}
