using System;

namespace Kinet {
  /// <summary>
  /// Each order turns the built-in CompareTo result into an Ordering. The Ordering order ranks LT
  /// below EQ below GT, whatever order the enum declares them in. For doubles, CompareTo puts NaN
  /// below every other value and equal to itself. The string order calls CompareTo on the left
  /// value, so the left string must not be null.
  /// </summary>
  public static class Orders {
    
    /// Combinator for creating orders for booleans
    public static readonly Order<bool> Bool = Order<bool>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Bool);

    /// Combinator for creating orders for bytes
    public static readonly Order<byte> Byte = Order<byte>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Byte);

    /// Combinator for creating orders for characters
    public static readonly Order<char> Char = Order<char>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Char);

    /// Combinator for creating orders for decimals
    public static readonly Order<decimal> Decimal = Order<decimal>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Decimal);

    /// Combinator for creating orders for doubles
    public static readonly Order<double> Double = Order<double>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Double);

    /// Combinator for creating orders for floats
    public static readonly Order<float> Float = Order<float>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Float);

    /// Combinator for creating orders for integers
    public static readonly Order<int> Int = Order<int>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Int);

    /// Combinator for creating orders for long integers
    public static readonly Order<long> Long = Order<long>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Long);

    /// Combinator for creating orders for short integers
    public static readonly Order<short> Short = Order<short>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.Short);

    /// Combinator for creating orders for orderings
    public static readonly Order<Ordering> Ordering = Order<Ordering>.order(
      (x, y) => x == y ? Kinet.Ordering.EQ : x == Kinet.Ordering.LT ? Kinet.Ordering.LT : y == Kinet.Ordering.LT ? Kinet.Ordering.GT : x == Kinet.Ordering.EQ ? Kinet.Ordering.LT: Kinet.Ordering.GT,
      Kinet.Equals.Ordering);

    /// Combinator for creating orders for strings
    public static readonly Order<string> String = Order<string>.order((x, y) => Extension.IntOrdering(x.CompareTo(y)), Kinet.Equals.String);

  }
}
