/*
 * Supplies Equal instances for built-in types, each built on the language == operator. The string
 * instance therefore compares by ordinal content, and two null strings count as equal.
 */
using System;

namespace Kinet {
  public static class Equals {
    public static readonly Equal<bool> Bool = Equal<bool>.equal((x, y) => x == y);
    public static readonly Equal<byte> Byte = Equal<byte>.equal((byte x, byte y) => x == y);
    public static readonly Equal<char> Char = Equal<char>.equal((char x, char y) => x == y);
    public static readonly Equal<decimal> Decimal = Equal<decimal>.equal((decimal x, decimal y) => x == y);
    /// <summary>
    /// Under IEEE rules == is false when either side is NaN, so the Double and Float instances
    /// treat NaN as unequal to itself.
    /// </summary>
    public static readonly Equal<double> Double = Equal<double>.equal((double x, double y) => x == y);
    public static readonly Equal<float> Float = Equal<float>.equal((float x, float y) => x == y);
    public static readonly Equal<int> Int = Equal<int>.equal((int x, int y) => x == y);
    public static readonly Equal<long> Long = Equal<long>.equal((long x, long y) => x == y);
    public static readonly Equal<short> Short = Equal<short>.equal((short x, short y) => x == y);
    public static readonly Equal<Ordering> Ordering = Equal<Ordering>.equal((x, y) => x == y);
    public static readonly Equal<string> String = Equal<string>.equal((x, y) => x == y);
  }
}
