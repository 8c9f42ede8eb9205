using System.Collections.Generic;

namespace Kinet {
  /// <summary>
  /// Combinator library for showing primitive types and collections of primitive types.
  ///
  /// Basic show combinators lie in the <code>Show</code> class.
  /// </summary>
  public static class Shows {
    /// Shows enumerables of integers.
    public static readonly Show<IEnumerable<int>> IEnumerableInt = Show<int>.AnyShow().IEnumerableShow;

    /// Shows enumerables of long integers.
    public static readonly Show<IEnumerable<long>> IEnumerableLong = Show<long>.AnyShow().IEnumerableShow;

    /// Shows enumerables of strings.
    public static readonly Show<IEnumerable<string>> IEnumerableString = Show<string>.AnyShow().IEnumerableShow;
  }
}
