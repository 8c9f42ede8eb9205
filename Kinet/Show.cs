using System;
using System.Linq;

namespace Kinet {

  /// <summary>
  /// A show takes an instance of a value to its string representation.
  ///
  /// The name "show" has been chosen instead of "toString" because
  ///
  /// (1) the signature is changed, so an overload is not possible
  ///     to add to all types
  /// (2) to easily show IEnumerables with interspace commas without
  ///     excess characters at the end
  /// </summary>
  public sealed partial class Show<A> {
    private readonly Func<A, Stream<char>> f;

    private Show(Func<A, Stream<char>> f) {
      this.f = f;
    }

    /// Show the given value as a string.
    public Stream<char> As(A a) {
      return f(a);
    }

    /// <summary>
    /// The contra-variant functor on Show.
    ///
    /// Transforms a show in <code>A</code> to a show in <code>B</code>, given a function from <code>B</code> to <code>a</code>.
    /// </summary>
    public Show<B> Comap<B>(Func<B, A> g) {
      // g runs before f. For example, a Show<int> comapped with string length shows a string as
      // its length.
      return Show<B>.show(b => f(g(b)));
    }

    /// Alternative form of As that prints to the console.
    public void Println(A a) {
      Print(a);
      Console.WriteLine();
    }

    /// Converts a <code>Show</code> instance to a <code>Show</code> instance for streams.
    public Show<Stream<A>> StreamShow {
      get {
        // The elements are shown inside angle brackets, separated by commas: 1, 2, 3 shown by
        // AnyShow gives <1,2,3>.
        return Show<Stream<A>>.show(t => '<' + t.Select(As).Intersperse(",".AsStream()).Join().Snoc(() => '>'));
      }
    }

    /// Converts a <code>Show</code> instance to a <code>Show</code> instance for enumerables.
    public Show<System.Collections.Generic.IEnumerable<A>> IEnumerableShow {
      get {
        // The opening bracket is supplied here; IEnumerableShowC continues from it.
        return Show<System.Collections.Generic.IEnumerable<A>>.show(e => IEnumerableShowC(e, "[".AsStream()));
      }
    }

    /// Converts a <code>Show</code> instance to a <code>Show</code> instance for
    /// products.
    public Show<Tuple2<A, B>> Tuple2Show<B>(Show<B> sb) {
      // The pair is shown in parentheses with a comma between: (1, "x") under AnyShow gives (1,x),
      // with no quotes.
      return Show<Tuple2<A, B>>.show(k => ('(' + As(k.a).Snoc(() => ',') + sb.As(k.b)).Snoc(() => ')'));
    }

    /// Prints the shown value to the console, with no newline.
    public void Print(A a) {
      foreach (var c in As(a))
        Console.Write(c);
    }

    /// Continues acc with the shown elements, separated by commas, and the closing bracket.
    public Stream<char> IEnumerableShowC(System.Collections.Generic.IEnumerable<A> e, Stream<char> acc) {
      var items = Stream<Stream<char>>.Empty;
      foreach (var a in e.Reverse())
        items = As(a) + items;
      return acc + items.Intersperse(",".AsStream()).Join().Snoc(() => ']');
    }

    /// Constructs a <code>Show</code> instance from the given function.
    public static Show<A> show(Func<A, Stream<char>> f) {
      return new Show<A>(f);
    }

    /// Shows any value using the built-in <code>ToString</code>
    public static Show<A> AnyShow() {
      // ToString is called on the value when it is shown, so a null value throws.
      return show(t => t.ToString().AsStream());
    }
  }
}
