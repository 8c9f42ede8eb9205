using System;

namespace Kinet {
  /// <summary>
  /// The append function is taken as given, and its associativity is never checked.
  /// </summary>
  public struct Semigroup<A> {
    
    private readonly Func<A, A, A> f;

    /// <summary>
    /// A default(Semigroup&lt;A&gt;) holds a null function, so Append on it throws.
    /// </summary>
    private Semigroup(Func<A, A, A> f) {
      this.f = f;
    }

    /// Appends two values together.
    public A Append(A a1, A a2) {
      return f(a1, a2);
    }

    /// Returns the append function of the semigroup.
    public Func<A, A, A> Apply {
      get {
        return f;
      }
    }

    /// Returns the append function of the semigroup in curried form.
    public Func<A, Func<A, A>> Curry {
      get {
        return f.Curry();
      }
    }

    /// Creates a semigroup from the given append function.
    public static Semigroup<A> semigroup(Func<A, A, A> f) {
      return new Semigroup<A>(f);
    }
  }
}
