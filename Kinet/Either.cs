/*
 * Holds exactly one of two values, with a flag that records which side is present. Fold and Swap
 * branch on the flag directly. The left and right properties wrap the Either in projections that
 * treat the chosen side as an optional value, offering enumeration, fallbacks and throwing
 * accessors.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Kinet {
  public struct Either<A, B> {
    private readonly bool l;
    private readonly A a;
    private readonly B b;

    private Either(bool l, A a, B b) {
      this.l = l;
      this.a = a;
      this.b = b;
    }

    /// <summary>
    /// A default(Either) has l false, so it reads as Right holding default(B).
    /// </summary>
    public bool IsLeft { get { return l; } }
    public bool IsRight { get { return !l; } }
    public EitherLeft left { get { return new EitherLeft(this); } }
    public EitherRight right { get { return new EitherRight(this); } }
    public Either<B, A> Swap { get { return l ? Either<B, A>.Right(a) : Either<B, A>.Left(b); } }
    public X Fold<X>(Func<A, X> left, Func<B, X> right) { return l ? left(a) : right(b); }

    /// <summary>
    /// Projection onto the left side; enumerating it yields the left value once or nothing, through
    /// ToOption.
    /// </summary>
    public struct EitherLeft : IEnumerable<A> {
      private readonly Either<A, B> e;

      internal EitherLeft(Either<A, B> e) {
        this.e = e;
      }

      IEnumerator<A> IEnumerable<A>.GetEnumerator() { return ToOption.GetEnumerator(); }
      IEnumerator IEnumerable.GetEnumerator() { return ToOption.GetEnumerator(); }

      public Either<A, B> EitherValue { get { return e; } }

      public void ForEach(Action<A> a) {
        if (e.IsLeft)
          a(e.a);
      }

      /// <summary>
      /// The fallback is a function, so it only runs when the value is Right.
      /// </summary>
      public A ValueOr(Func<A> a) {
        return e.IsLeft ? e.a : a();
      }

      /// <summary>
      /// Turns a Right into an A with f, so there is a result in both cases; Left(2).left.Reduce(b
      /// =&gt; 0) gives 2.
      /// </summary>
      public A Reduce(Func<B, A> f) {
        return e.IsLeft ? e.a : f(e.b);
      }

      public A Value {
        get {
          if (e.IsLeft)
            return e.a;
          else
            throw new Exception("Value on empty Either.left");
        }
      }

      public Option<A> ToOption {
        get {
          return e.IsLeft ? Option<A>.Some(e.a) : Option<A>.Empty;
        }
      }
    }

    public struct EitherRight : IEnumerable<B> {
      private readonly Either<A, B> e;

      internal EitherRight(Either<A, B> e) {
        this.e = e;
      }

      IEnumerator<B> IEnumerable<B>.GetEnumerator() { return ToOption.GetEnumerator(); }
      IEnumerator IEnumerable.GetEnumerator() { return ToOption.GetEnumerator(); }

      public Either<A, B> EitherValue { get { return e; } }

      public void ForEach(Action<B> a) {
        if (e.IsRight)
          a(e.b);
      }

      public B ValueOr(Func<B> b) {
        return e.IsLeft ? b() : e.b;
      }

      public B Reduce(Func<A, B> f) {
        return e.IsLeft ? f(e.a) : e.b;
      }

      public B Value {
        get {
          if (e.IsRight)
            return e.b;
          else
            throw new Exception("Value on empty Either.right");
        }
      }

      public Option<B> ToOption {
        get {
          return e.IsRight ? Option<B>.Some(e.b) : Option<B>.Empty;
        }
      }
    }

    /// <summary>
    /// The unused side is filled with its default value and is never read, since every accessor
    /// checks l first.
    /// </summary>
    public static Either<A, B> Left(A a) { return new Either<A, B>(true, a, default(B)); }
    public static Either<A, B> Right(B b) { return new Either<A, B>(false, default(A), b); }
  }
}
