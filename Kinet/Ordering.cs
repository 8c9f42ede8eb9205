namespace Kinet {
  /// <summary>
  /// The declaration order EQ, LT, GT is not the ranking, which Orders.Ordering defines as LT, EQ,
  /// GT. Do not compare the underlying values.
  /// </summary>
  public enum Ordering {
    /// Equal ordering. Indicates two values are equal
    EQ,
    /// Less-than ordering. Indicates one value is "lower" than another
    LT,
    /// Greater-than ordering. Indicates one value is "greater" than another
    GT
  }
}
