using System;

namespace Kinet {
  public struct Tuple3<A, B, C> {

    // The type constructor of product types is compatible both via the universal quantifier and
    // the existential quantifier. Therefore, it is not clear whether there are laws to implement

    private readonly A aa;
    private readonly B bb;
    private readonly C cc;

    /// <summary>
    /// The constructor is private. Apart from default(Tuple3&lt;A, B, C&gt;), the only way to build
    /// a tuple is tuple3.
    /// </summary>
    private Tuple3(A a, B b, C c) {
      aa = a;
      bb = b;
      cc = c;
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

    /// Returns the third argument of the product
    public C c {
      get {
        return cc;
      }
    }

    /// Maps the first type of the product by the given function.
    public Tuple3<X, B, C> First<X>(Func<A, X> f) {
      // Only the first component is mapped. The other two are copied unchanged, and f runs at
      // once.
      return Tuple3<X, B, C>.tuple3(f(aa), bb, cc);
    }

    /// Maps the second type of the product by the given function.
    public Tuple3<A, X, C> Second<X>(Func<B, X> f) {
      // Only the second component is mapped. The others are copied unchanged.
      return Tuple3<A, X, C>.tuple3(aa, f(bb), cc);
    }

    /// Maps the third type of the product by the given function.
    public Tuple3<A, B, X> Third<X>(Func<C, X> f) {
      // Only the third component is mapped. The others are copied unchanged.
      return Tuple3<A, B, X>.tuple3(aa, bb, f(cc));
    }

    /// Collapses the elements of the product by the supplied function
    public X Fold<X>(Func<A, B, C, X> f) {
      // The components are passed in order: first, second, third.
      return f(aa, bb, cc);
    }

    /// Creates an product from the given arguments
    public static Tuple3<A, B, C> tuple3(A a, B b, C c) {
      return new Tuple3<A, B, C>(a, b, c);
    }

  }
}
