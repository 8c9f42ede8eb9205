using System;
using System.Collections.Generic;
using System.Text;

namespace Kinet {
  /// <summary>
  /// Combinator library for semigroups.
  /// </summary>
  public static class Semigroups {
    /// Integer addition semigroup
    public static readonly Semigroup<int> IntAddition = Semigroup<int>.semigroup((x, y) => x + y);

    /// Integer multiplication semigroup.
    public static readonly Semigroup<int> IntMultiplication = Semigroup<int>.semigroup((x, y) => x * y);

    /// Long integer addition semigroup
    public static readonly Semigroup<long> LongAddition = Semigroup<long>.semigroup((x, y) => x + y);

    /// Long integer multiplication semigroup.
    public static readonly Semigroup<long> LongMultiplication = Semigroup<long>.semigroup((x, y) => x * y);

    /// Boolean OR semigroup
    public static readonly Semigroup<bool> Disjunction = Semigroup<bool>.semigroup((x, y) => x || y);

    /// Boolean AND semigroup.
    public static readonly Semigroup<bool> Conjunction = Semigroup<bool>.semigroup((x, y) => x && y);

    /// The string concatenation semigroup.
    public static readonly Semigroup<string> String = Semigroup<string>.semigroup((x, y) => x + y);

    /// The StringBuilder concatenation semigroup.
    public static readonly Semigroup<StringBuilder> StringBuilder = Semigroup<StringBuilder>.semigroup((x, y) => new StringBuilder().Append(x).Append(y));

    /// The endo-function semigroup
    public static Semigroup<Func<A, A>> Endo<A>() {
      // The left function runs first: with x = a + 1 and y = a * 2, the appended function maps 3
      // to 8.
      return Semigroup<Func<A, A>>.semigroup((x, y) => a => y(x(a)));
    }

    /// The identity function semigroup
    public static Semigroup<Func<A>> Identity<A>(Semigroup<A> s) {
      // Both thunks run every time the result is called, the left one before the right.
      return Semigroup<Func<A>>.semigroup((x, y) => () => s.Append(x(), y()));
    }

    /// The function semigroup
    public static Semigroup<Func<A, B>> Func<A, B>(Semigroup<B> s) {
      // Both functions get the same argument, and their results are appended in the semigroup s:
      // the left result first.
      return Semigroup<Func<A, B>>.semigroup((x, y) => a => s.Append(x(a), y(a)));
    }

    /// The list semigroup
    public static Semigroup<List<A>> List<A>() {
      return Semigroup<List<A>>.semigroup((x, y) => x + y);
    }

    /// The stream semigroup
    public static Semigroup<Stream<A>> Stream<A>() {
      // The left stream's elements come first. The right stream is returned as is once the left
      // one runs out.
      return Semigroup<Stream<A>>.semigroup((x, y) => x + y);
    }

    /// The optional semigroup
    public static Semigroup<Option<A>> Option<A>() {
      // The first non-empty option wins. Some(1) with Some(2) gives Some(1), and Empty with
      // Some(2) gives Some(2).
      return Semigroup<Option<A>>.semigroup((x, y) => x.IsEmpty ? y : x);
    }

  }
}
