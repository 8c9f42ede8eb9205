using System;
using System.Collections;
using System.Collections.Generic;

namespace Kinet {
  /// <summary>
  /// An optional value: Some holds exactly one value, Empty none. default(Option&lt;A&gt;) is
  /// Empty. Enumerates zero or one element.
  /// </summary>
  public struct Option<A> : IEnumerable<A> {
    private readonly bool some;
    private readonly A a;

    private Option(A a) {
      this.some = true;
      this.a = a;
    }

    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

    public IEnumerator<A> GetEnumerator() {
      if (some)
        yield return a;
    }

    public bool IsEmpty { get { return !some; } }
    public bool IsNotEmpty { get { return some; } }

    /// <summary>
    /// Throws when the option is empty, so check IsNotEmpty or use ValueOr first.
    /// </summary>
    public A Value { get { return ValueErr("Value on empty Option"); } }

    public A ValueErr(string message) {
      if (some)
        return a;
      else
        throw new Exception(message);
    }

    public A ValueOr(Func<A> alternative) {
      return some ? a : alternative();
    }

    public B Fold<B>(Func<A, B> some, Func<B> none) {
      return this.some ? some(a) : none();
    }

    public Option<A> Where(Func<A, bool> p) {
      return some && p(a) ? this : Empty;
    }

    public Option<A> OrElse(Func<Option<A>> o) {
      return some ? this : o();
    }

    public void ForEach(Action<A> f) {
      if (some)
        f(a);
    }

    public Stream<A> ToStream { get { return some ? a.StreamValue() : Stream<A>.Empty; } }

    public static Option<A> Some(A a) { return new Option<A>(a); }
    public static Option<A> Empty { get { return default(Option<A>); } }
  }
}
