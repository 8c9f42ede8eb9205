using System;

namespace Kinet {
  public struct Tuple2<A, B> {

    // The type constructor of product types is compatible both via the universal quantifier and
    // the existential quantifier. Therefore, it is not clear whether there are laws to implement

    private readonly A aa;
    private readonly B bb;

    /// <summary>
    /// The constructor is private. Apart from default(Tuple2&lt;A, B&gt;), which holds the default
    /// of each type, the only way to build a tuple is tuple2.
    /// </summary>
    private Tuple2(A a, B b) {
      aa = a;
      bb = b;
    }

    /// Returns the first argument of the product
    public A a {
      get {
        return aa;
      }
    }

    /// Returns the second argument of the product
    public B b {
      get {
        return bb;
      }
    }

    /// Maps the first type of the product by the given function.
    public Tuple2<X, B> First<X>(Func<A, X> f) {
      // Only the first component is mapped. The second is copied unchanged, and f runs at once.
      return Tuple2<X, B>.tuple2(f(aa), bb);
    }

    /// Maps the second type of the product by the given function.
    public Tuple2<A, X> Second<X>(Func<B, X> f) {
      return Tuple2<A, X>.tuple2(aa, f(bb));
    }

    /// Collapses the elements of the product by the supplied function
    public X Fold<X>(Func<A, B, X> f) {
      // The components are passed in order, first then second.
      return f(aa, bb);
    }

    /// Creates an product from the given arguments
    public static Tuple2<A, B> tuple2(A a, B b) {
      return new Tuple2<A, B>(a, b);
    }

  }
}
