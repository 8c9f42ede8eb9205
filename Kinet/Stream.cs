using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kinet {
  /// <summary>
  /// A lazy stream (or list) of values.
  /// </summary>
  /// <typeparam name="A">The type of values of the stream.</typeparam>
  // Like its Haskell counterpart, this is a sequential (linear) data structure with
  // element access start time of O(1) and end time of O(n)
  //
  // * Access
  //   (a) First Element: O(1) - Length of 1
  //   (b) Last Element: O(n) - Length of n traversal
  // * Change
  //   (a) Cons (Prepend): O(1) - constant time operation
  //   (b) Snoc (Append): O(1) + O(n) - evaluation of constant time operation plus
  //                                    cost of Append. If the first stream is
  //                                    empty the cost is O(1) otherwise it is
  //                                    the cost of the first operation O(n)
  //   (c) Append: O(n) - the length of the first stream
  public class Stream<A> : IEnumerable, IEnumerable<A> {
    /// <summary>
    /// When e is true the cell is empty, and h and t are only placeholders. Head and Tail check e
    /// before reading them.
    /// </summary>
    private readonly bool e;
    private readonly Lazy<A> h;
    private readonly Lazy<Stream<A>> t;

    private Stream(bool e, Lazy<A> h, Lazy<Stream<A>> t) {
      this.e = e;
      this.h = h;
      this.t = t;
    }

    /// <summary>
    /// Both enumerator interfaces use the same enumerator, so generic and non-generic iteration
    /// behave alike.
    /// </summary>
    IEnumerator<A> IEnumerable<A>.GetEnumerator() {
      return Enumerate();
    }

    IEnumerator IEnumerable.GetEnumerator() {
      return Enumerate();
    }

    // Provides efficient enumeration of the stream
    private StreamEnumerator Enumerate() {
      return new StreamEnumerator(this);
    }

    /// <summary>
    /// Current is valid only after MoveNext has returned true. Before that, a is null; at the end
    /// it is the empty cell, whose Head throws.
    /// </summary>
    private class StreamEnumerator : IEnumerator, IDisposable, IEnumerator<A> {
      private readonly Stream<A> o;
      private Stream<A> a;
      /// <summary>
      /// While atStart is true, the next MoveNext starts again from the original stream o.
      /// </summary>
      private bool atStart = true;

      public StreamEnumerator(Stream<A> o) {
        this.o = o;
      }

      A IEnumerator<A>.Current {
        get {
          return a.Head;
        }
      }

      public void Dispose() {
      }

      /// <summary>
      /// Reset only raises the flag. The walk restarts from o on the next MoveNext.
      /// </summary>
      public void Reset() {
        atStart = true;
      }

      public bool MoveNext() {
        if (atStart) {
          a = o;
          atStart = false;
        } else {
          a = a.Tail;
        }
        return !a.IsEmpty;
      }

      public object Current {
        get {
          return a.Head;
        }
      }
    }

    /// <summary>
    /// If the stream is empty, throws an exception. Otherwise evaluates and returns the implementing
    /// value of the stream.
    /// </summary>
    /// <value>The head element of the stream.</value>
    public A Head {
      get {
        // Empty cells hold a placeholder head, so this guard keeps it from being returned.
        if (e)
          throw new Exception("Head on empty Stream");
        return h.Value;
      }
    }

    /// <summary>
    /// If the stream is empty, throws an exception. Otherwise evaluates and returns
    /// the rest of the implementing stream.
    /// </summary>
    /// <value>The tail of the stream.(</value>
    // Laws
    // * Right identity: Cons(ta, tas).Tail === tas
    public Stream<A> Tail {
      get {
        // The tail placeholder of an empty cell yields null, so this guard keeps it from being
        // returned.
        if (e)
          throw new Exception("Tail on empty Stream");
        return t.Value;
      }
    }

    /// <summary>
    /// If the stream is empty, throws an exception. Otherwise evaluates and returns
    /// the last stream of the implementing stream.
    /// </summary>
    /// <value>The last element of the stream.</value>
    public A Last {
      get {
        if (e)
          throw new Exception("Last on empty Stream");
        // This recurses once per element, so the stack depth grows with the length.
        return Tail.IsEmpty ? Head : Tail.Last;
      }
    }

    /// <summary>
    /// If the stream is empty, throws an exception. Otherwise evaluates and returns
    /// the stream with the last element removed.
    /// </summary>
    public Stream<A> Init {
      get {
        if (e)
          throw new Exception("Init on empty Stream");
        // The result stays lazy. Only the first cell of each tail is forced, to find where the
        // stream ends.
        return Tail.IsEmpty ? Stream<A>.Empty : Stream<A>.Cons(() => Head, () => Tail.Init);
      }
    }

    /// <summary>
    /// Attempts to return the head of the stream in an optional.
    /// </summary>
    /// <returns>The head exposed in an optional if the stream is non-empty, otherwise <code>Empty</code>.</returns>
    public Option<A> SafeHead {
      get {
        return IsEmpty ? Option<A>.Empty : Option<A>.Some(Head);
      }
    }

    /// <summary>
    /// Attempts to return the tail of the stream in an optional.
    /// </summary>
    /// <returns>The tail exposed in an optional if the stream is non-empty, otherwise <code>Empty</code>.</returns>
    public Option<Stream<A>> SafeTail {
      get {
        return IsEmpty ? Option<Stream<A>>.Empty : Option<Stream<A>>.Some(Tail);
      }
    }

    /// <summary>
    /// If the stream is empty, executes the given function and returns its side-effected value. Otherwise
    /// returns the head of the stream.
    /// </summary>
    /// <param name="a">A function that produces a side-effect and returns a value.</param>
    /// <returns>The evaluated side-effected value of the given function or the head of the stream.</returns>
    public A HeadOr(Func<A> a) {
      return IsEmpty ? a() : Head;
    }

    /// <summary>
    /// If the stream is empty, executes the given function and returns its side-effected value. Otherwise
    /// returns the tail of the stream.
    /// </summary>
    /// <param name="a">A function that produces a side-effect and returns a value.</param>
    /// <returns>The evaluated side-effected value of the given function or the tail of the stream.</returns>
    public Stream<A> TailOr(Func<Stream<A>> a) {
      return IsEmpty ? a() : Tail;
    }

    /// <summary>
    /// Collapses this stream structure to another value of type <code>X</code> given when stream is empty and when the stream is non-empty.
    /// </summary>
    /// <param name="nil">A function returning the value of type <code>X</code> when the stream is empty.</param>
    /// <param name="headTail">A function returning the value of type <code>X</code> for a function on the implementing head and the stream's tail value.</param>
    /// <returns></returns>
    public X Fold<X>(Func<X> nil, Func<A, Stream<A>, X> headTail) {
      return IsEmpty ? nil() : headTail(Head, Tail);
    }

    /// <summary>
    /// States whether an implementing stream is empty.
    /// </summary>
    /// <returns><code>true</code> if the stream is empty, <code>false</code> otherwise.</returns>
    public bool IsEmpty {
      get {
        return e;
      }
    }

    /// <summary>
    /// States whether an implementing stream is non-empty.
    /// </summary>
    /// <returns><code>true</code> if the stream is non-empty, <code>false</code> otherwise.</returns>
    public bool IsNotEmpty {
      get {
        return !e;
      }
    }

    /// <summary>
    /// Folds this stream to the right.
    /// </summary>
    public B FoldRight<B>(Func<Func<A>, Func<B>, B> f, Func<B> b) {
      // The head and the rest are passed as thunks, so f can stop without evaluating the rest. All
      // and Any rely on this to stop early.
      return e ? b() : f(() => Head, () => Tail.FoldRight(f, b));
    }

    /// <summary>
    /// Folds this stream to the left. Every cell is forced.
    /// </summary>
    public B FoldLeft<B>(Func<B, A, B> f, B z) {
      var b = z;
      for (var s = this; s.IsNotEmpty; s = s.Tail)
        b = f(b, s.Head);
      return b;
    }

    /// <summary>
    /// Appends the given deferred stream to the end of this stream.
    /// </summary>
    public Stream<A> Append(Lazy<Stream<A>> x) {
      // x is forced only when this stream runs out; if this stream is infinite, it never is.
      return IsEmpty ? x.Value : Cons(() => Head, () => Tail.Append(x));
    }

    /// <summary>
    /// Maps the given function on this stream, applying the function on the head of the stream.
    ///
    /// Equal to functor map.
    /// </summary>
    public Stream<B> Select<B>(Func<A, B> f) {
      // Instance methods take precedence over the System.Linq extensions, so query syntax on a
      // Stream calls this method and gets a Stream back.
      return IsEmpty ? Stream<B>.Empty : Stream<B>.Cons(() => f(Head), () => Tail.Select(f));
    }

    /// <summary>
    /// Maps the given function on all elements of this stream, flattening the result
    /// in to one stream.
    ///
    /// Equal to monad flat map.
    /// </summary>
    public Stream<B> SelectMany<B>(Func<A, Stream<B>> f) {
      // f runs at once on the head. If it returns an empty stream, the next element is processed
      // at once as well.
      return IsEmpty ? Stream<B>.Empty : f(Head).Append(Lazy<Stream<B>>.Val(() => Tail.SelectMany(f)));
    }

    /// <summary>
    /// Maps the given functions across all elements of the stream, flattens the results into one stream,
    /// applies a function across all elements (accumulated across each list) and collapses the result into
    /// another stream of possibly different type.
    ///
    /// Equal to monad flat map in query syntax.
    /// </summary>
    public Stream<C> SelectMany<B, C>(Func<A, Stream<B>> p, Func<A, B, C> f) {
      return SelectMany(a => p(a).Select(b => f(a, b)));
    }

    /// <summary>
    /// Retains all elements that satisfy the given predicate.
    /// </summary>
    public Stream<A> Where(Func<A, bool> p) {
      // Elements that fail p are skipped eagerly, up to the next match. On an infinite stream with
      // no later match this never returns.
      return FoldRight<Stream<A>>((a, b) => p(a()) ? Cons(a, b) : b(), () => Empty);
    }

    /// <summary>
    /// Takes the given number of stream elements from this stream from the front.
    /// </summary>
    public Stream<A> Take(int n) {
      // A count of zero or less gives the empty stream. Each cell passes on a count one lower.
      return n <= 0 || e ? Empty : Cons(() => Head, () => Tail.Take(n - 1));
    }

    /// <summary>
    /// Drops the given number of stream elements from this stream from the front.
    /// </summary>
    public Stream<A> Drop(int n) {
      // The first n cells are walked at once. Dropping more elements than there are gives the
      // empty stream.
      return n <= 0 ? this : e ? Empty : Tail.Drop(n - 1);
    }

    /// <summary>
    /// Takes the elements from this stream from the front until the given predicate evaluates to <code>false</code>.
    /// </summary>
    public Stream<A> TakeWhile(Func<A, bool> p) {
      // p runs on the head as soon as this is called; the rest is tested lazily.
      return e ? this : p(Head) ? Cons(() => Head, () => Tail.TakeWhile(p)) : Empty;
    }

    /// <summary>
    /// Drops the elements from this stream from the front until the given predicate evaluates to <code>false</code>.
    /// </summary>
    public Stream<A> DropWhile(Func<A, bool> p) {
      // A loop keeps the stack depth constant however many elements are dropped.
      var s = this;
      while (true)
        if (s.IsEmpty || !p(s.Head))
          return s;
        else
          s = s.Tail;
    }

    /// <summary>
    /// Returns a stream where an element is placed between every other element.
    /// </summary>
    // asStream(1,2,3,4).Intersperse(5) ~ asStream(1,5,2,5,3,5,4)
    public Stream<A> Intersperse(A a) {
      // A stream with zero or one element is returned unchanged.
      return IsEmpty || Tail.IsEmpty ? this : Cons(() => Head, () => Cons(() => a, () => Tail.Intersperse(a)));
    }

    /// <summary>
    /// Puts the given stream between all streams of this outer stream and returns them flattened into
    /// one stream. It is not as general as <code>Bind</code>, though the relationship <code>Bind</code> is
    /// to <code>Flatten</code> as <code>Intercalate</code> is to <code>Intersperse</code>.
    /// </summary>
    public Stream<A> Intercalate(Stream<Stream<A>> a) {
      // This stream is the separator placed between the streams of a.
      return a.Intersperse(this).Flatten();
    }

    /// <summary>
    /// Returns the number of elements in this stream.
    /// </summary>
    public int Length {
      get {
        // Every cell is forced, so this never returns on an infinite stream.
        return this.FoldLeft((b, _) => b + 1, 0);
      }
    }

    /// <summary>
    /// Evaluates the whole of this stream and returns a new stream with its elements reversed.
    /// </summary>
    public Stream<A> Reverse() {
      // Each element is put in front of the result so far, so 1, 2, 3 becomes 3, 2, 1.
      return this.FoldLeft((b, a) => b.Cons(() => a), Empty);
    }

    /// <summary>
    /// Prepends the implementing value on the given stream.
    /// </summary>
    public Stream<A> Cons(Func<A> h) {
      // h becomes the new head, in front of this stream.
      return Cons(h, () => this);
    }

    /// <summary>
    /// Appends the implementing value on the given stream.
    /// </summary>
    public Stream<A> Snoc(Func<A> h) {
      // h runs only when traversal reaches the end of this stream.
      return Append(Lazy<Stream<A>>.Val(() => h().StreamValue()));
    }

    /// <summary>
    /// Applies a pointwise function of all consecutive elements of this stream from front to back.
    ///
    /// Equal to <code>Zip + Select</code>.
    /// </summary>
    public Stream<C> ZipWith<B, C>(Stream<B> bs, Func<A, B, C> f) {
      // The result is as long as the shorter stream: zipping 3 elements with 5 gives 3.
      return IsEmpty || bs.IsEmpty ? Stream<C>.Empty : Stream<C>.Cons(() => f(Head, bs.Head), () => Tail.ZipWith(bs.Tail, f));
    }

    /// <summary>
    /// Applies a pointwise tupling of all consecutive elements revealing a stream of pairs.
    /// </summary>
    public Stream<Tuple2<A, B>> Zip<B>(Stream<B> bs) {
      return ZipWith(bs, Tuple2<A, B>.tuple2);
    }

    /// <summary>
    /// Extracts the element of this stream at the given list index. Indices are zero-based
    /// and are from the front to back. For example:
    /// <code>as[0]</code> yields the first element in the stream and <code>as[as.Length - 1]</code>
    /// yields the last element in the stream.
    /// </summary>
    public Option<A> this[int n] {
      get {
        // A negative index, or one past the end, gives Empty rather than throwing. stream(7, 8)[1]
        // is Some(8), and [2] is Empty.
        return n < 0 || IsEmpty ? Option<A>.Empty : n == 0 ? Option<A>.Some(Head) : Tail[n - 1];
      }
    }

    /// <summary>
    /// Applies the given predicate to all elements of the stream. Equals true if all elements satisfy the predicate.
    /// </summary>
    public bool All(Func<A, bool> f) {
      // On an empty stream the result is true. The walk stops at the first element that fails.
      return this.FoldRight((a, b) => f(a()) && b(), () => true);
    }

    /// <summary>
    /// Applies the given predicate to elements of the stream until a match is found. Equals true if an element satisfies the predicate.
    /// </summary>
    public bool Any(Func<A, bool> f) {
      // On an empty stream the result is false. The walk stops at the first match.
      return this.FoldRight((a, b) => f(a()) || b(), () => false);
    }

    /// <summary>
    /// The empty stream.
    /// </summary>
    public static Stream<A> Empty {
      get {
        // A new empty cell is built on every access. Its placeholders are never read, because Head
        // and Tail throw first.
        return new Stream<A>(true, Lazy<A>.Val(() => default(A)), Lazy<Stream<A>>.Val(() => null));
      }
    }

    /// <summary>
    /// Returns a stream from the given deferred head and deferred tail.
    /// </summary>
    public static Stream<A> Cons(Lazy<A> h, Lazy<Stream<A>> t) {
      return new Stream<A>(false, h, t);
    }

    /// <summary>
    /// Returns a stream from the given deferred head and deferred tail.
    /// </summary>
    public static Stream<A> Cons(Func<A> h, Func<Stream<A>> t) {
      return new Stream<A>(false, Lazy<A>.Val(h), Lazy<Stream<A>>.Val(t));
    }

    /// <summary>
    /// Creates a stream from the given arguments.
    /// </summary>
    public static Stream<A> stream(params A[] a) {
      var r = Empty;
      // The array is walked from the end, so prepending keeps the argument order: stream(1, 2, 3)
      // yields 1, 2, 3.
      for (var i = a.Length - 1; i >= 0; i--) {
        r = a[i] + r;
      }
      return r;
    }

    /// <summary>
    /// Appends the second stream on the front of the first stream.
    /// </summary>
    public static Stream<A> operator +(Stream<A> x, Stream<A> y) {
      // The result is x followed by y. y is returned as is, not copied, once x runs out.
      return x.IsEmpty ? y : Cons(() => x.Head, () => x.Tail + y);
    }

    /// <summary>
    /// Prepends the given value on the given stream.
    /// </summary>
    public static Stream<A> operator +(A x, Stream<A> y) {
      // x is captured as given, and y is not copied.
      return Cons(() => x, () => y);
    }
  }
}
