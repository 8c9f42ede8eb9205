using System;

namespace Kinet {
  /// <summary>
  /// Comparison and equality are stored separately and nothing checks that they agree, so Equal can
  /// differ from Compare returning EQ.
  /// </summary>
  public struct Order<A> {
    private readonly Func<A, A, Ordering> f;
    private readonly Equal<A> e;
    
    public Order(Func<A, A, Ordering> f, Equal<A> e) {
      this.f = f;
      this.e = e;
    }
    
    public Func<A, A, Ordering> Ord {
      get {
        return f;
      }
    }
    
    public Equal<A> Eq {
      get {
        return e;
      }
    }

    /// Returns true if the two arguments are equal
    public bool Equal(A a1, A a2) {
      return e.Apply(a1, a2);
    }

    /// Returns the ordering of the two arguments
    public Ordering Compare(A a1, A a2) {
      return f(a1, a2);
    }

    /// Returns true if the left argument is less than the right argument
    public bool LessThan(A a1, A a2) {
      return Compare(a1, a2) == Ordering.LT;
    }

    /// Returns true if the left argument is greater than the right argument
    public bool GreaterThan(A a1, A a2) {
      return Compare(a1, a2) == Ordering.GT;
    }

    /// Returns the greater argument
    public A Max(A a1, A a2) {
      // On a tie the second argument is returned, so Max(x, y) with equal x and y gives y.
      return GreaterThan(a1, a2) ? a1 : a2;
    }

    /// Returns the lower argument
    public A Min(A a1, A a2) {
      // On a tie the second argument is returned, just as in Max.
      return LessThan(a1, a2) ? a1 : a2;
    }

    /// Allows an order to be transformed to another order of a different type if a function to transform that type is available.
    public Order<B> Comap<B>(Func<B, A> g) {
      // A lambda inside a struct member cannot capture this, so the order is copied into a local
      // first.
      Order<A> t = this;
      // Both the comparison and the equality are pulled back through g, so the two stay consistent
      // with each other.
      return Order<B>.order((x, y) => t.Compare(g(x), g(y)), e.Comap(g));
    }

    /// Creates an order from the given comparison function and equal.
    public static Order<A> order(Func<A, A, Ordering> f, Equal<A> e) {
      return new Order<A>(f, e);
    }

    /// Creates an order from the given comparison function and equality function.
    public static Order<A> order(Func<A, A, Ordering> f, Func<A, A, bool> e) {
      return new Order<A>(f, Equal<A>.equal(e));
    }

  }
}
