/*
 * Builds ready-made enumerators for the built-in numeric types, bool and Ordering, each with its
 * type's bounds as Max and Min and the matching order from Orders. All of them use the
 * five-argument overload, so Plus is DefaultPlus. Stepping by n therefore calls successor n times:
 * Int.From(0, 1000000) loops a million times for each element.
 */
using System;

namespace Kinet {
  public static class Enumerators {
    /// <summary>
    /// false is the minimum and true the maximum; the successor and predecessor lambdas branch on
    /// the current bool to move between the two values.
    /// </summary>
    public static readonly Enumerator<bool> Bool = Enumerator<bool>.enumerator((i) => i.OrSome(() => true), (i) => i.OrNone(() => false), Option<bool>.Some(true), Option<bool>.Some(false), Orders.Bool);
    /// <summary>
    /// The comparison with MaxValue comes before the increment so the step is never tried at the
    /// bound. The cast is needed because byte arithmetic produces an int.
    /// </summary>
    public static readonly Enumerator<byte> Byte = Enumerator<byte>.enumerator((i) => (i == byte.MaxValue).OrSome(() => (byte) (i + 1)), (i) => (i == byte.MinValue).OrSome(() => (byte) (i - 1)), Option<byte>.Some(byte.MaxValue), Option<byte>.Some(byte.MinValue), Orders.Byte);
    public static readonly Enumerator<char> Char = Enumerator<char>.enumerator((i) => (i == char.MaxValue).OrSome(() => (char) (i + 1)), (i) => (i == char.MinValue).OrSome(() => (char) (i - 1)), Option<char>.Some(char.MaxValue), Option<char>.Some(char.MinValue), Orders.Char);
    /// <summary>
    /// Checking the bound first matters here: decimal.MaxValue + 1 throws an OverflowException, and
    /// int.MaxValue + 1 in an unchecked context wraps around to int.MinValue.
    /// </summary>
    public static readonly Enumerator<decimal> Decimal = Enumerator<decimal>.enumerator((i) => (i == decimal.MaxValue).OrSome(() => i + 1), (i) => (i == decimal.MinValue).OrSome(() => i - 1), Option<decimal>.Some(decimal.MaxValue), Option<decimal>.Some(decimal.MinValue), Orders.Decimal);
    public static readonly Enumerator<float> Float = Enumerator<float>.enumerator((i) => (i == float.MaxValue).OrSome(() => i + 1), (i) => (i == float.MinValue).OrSome(() => i - 1), Option<float>.Some(float.MaxValue), Option<float>.Some(float.MinValue), Orders.Float);
    public static readonly Enumerator<double> Double = Enumerator<double>.enumerator((i) => (i == double.MaxValue).OrSome(() => i + 1), (i) => (i == double.MinValue).OrSome(() => i - 1), Option<double>.Some(double.MaxValue), Option<double>.Some(double.MinValue), Orders.Double);
    public static readonly Enumerator<int> Int = Enumerator<int>.enumerator((i) => (i == int.MaxValue).OrSome(() => i + 1), (i) => (i == int.MinValue).OrSome(() => i - 1), Option<int>.Some(int.MaxValue), Option<int>.Some(int.MinValue), Orders.Int);
    public static readonly Enumerator<long> Long = Enumerator<long>.enumerator((i) => (i == long.MaxValue).OrSome(() => i + 1), (i) => (i == long.MinValue).OrSome(() => i - 1), Option<long>.Some(long.MaxValue), Option<long>.Some(long.MinValue), Orders.Long);
    public static readonly Enumerator<short> Short = Enumerator<short>.enumerator((i) => (i == short.MaxValue).OrSome(() => (short) (i + 1)), (i) => (i == short.MinValue).OrSome(() => (short) (i - 1)), Option<short>.Some(short.MaxValue), Option<short>.Some(short.MinValue), Orders.Short);
    /// <summary>
    /// Steps along the chain LT, EQ, GT; GT is Max and LT is Min.
    /// </summary>
    public static readonly Enumerator<Ordering> Ordering = Enumerator<Ordering>.enumerator((i) => (i == Kinet.Ordering.LT).OrNone(() => Kinet.Ordering.EQ).OrElse(() => (i == Kinet.Ordering.EQ).OrNone(() => Kinet.Ordering.GT)), (i) => (i == Kinet.Ordering.GT).OrNone(() => Kinet.Ordering.EQ).OrElse(() => (i == Kinet.Ordering.EQ).OrNone(() => Kinet.Ordering.LT)), Option<Kinet.Ordering>.Some(Kinet.Ordering.GT), Option<Kinet.Ordering>.Some(Kinet.Ordering.LT), Orders.Ordering);
  }
}
