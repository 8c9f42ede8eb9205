/*
 * Describes how to step through an ordered type: successor and predecessor functions, optional
 * bounds, an order, and a jump-by-n function. From and Range turn these into lazy streams by
 * calling plus repeatedly and recursing on each result. The overloads without a plus function fill
 * it in with DefaultPlus, which walks successor or predecessor one step at a time.
 */
using System;

namespace Kinet {
  public struct Enumerator<A> {
    private readonly Func<A, Option<A>> successor;
    private readonly Func<A, Option<A>> predecessor;
    private readonly Option<A> max;
    private readonly Option<A> min;
    private readonly Order<A> order;
    private readonly Func<A, long, Option<A>> plus;

    public Enumerator(Func<A, Option<A>> successor, Func<A, Option<A>> predecessor, Option<A> max, Option<A> min, Order<A> order, Func<A, long, Option<A>> plus) {
      this.successor = successor;
      this.predecessor = predecessor;
      this.max = max;
      this.min = min;
      this.order = order;
      this.plus = plus;
    }

    public Func<A, Option<A>> Successor { get { return successor; } }
    public Func<A, Option<A>> Predecessor { get { return predecessor; } }
    public Option<A> Max { get { return max; } }
    public Option<A> Min { get { return min; } }
    public Order<A> Order { get { return order; } }
    public Func<A, long, Option<A>> Plus { get { return plus; } }

    public Stream<A> From(A a) {
      return From(a, 1);
    }

    /// <summary>
    /// Copied into t because a lambda inside a struct cannot capture this; the tail is built only
    /// when read, and the stream ends once plus returns empty.
    /// </summary>
    public Stream<A> From(A a, long step) {
      var t = this;
      return Stream<A>.Cons(() => a, () =>
             t.Plus(a, step).Fold<Stream<A>>((k) => t.From(k, step), ()
             => Stream<A>.Empty));
    }

    public Stream<A> Range(A from, A to) {
      return Range(from, to, 1);
    }

    /// <summary>
    /// If from equals to or the step points away from to, the range is from.StreamValue().
    /// Otherwise each next value is kept only while it has not passed to. Example: Int.Range(1, 4,
    /// 2) gives 1, then plus yields 3, which is kept; from 3 the next value is 5, which passes 4
    /// and is dropped, so the stream is 1, 3.
    /// </summary>
    public Stream<A> Range(A from, A to, long step) {
      var o = order.Compare(from, to);
      var t = this;
      return o.IsEq() || (step > 0 && o.IsGt()) || (step < 0 && o.IsLt()) ? from.StreamValue() : Stream<A>.Cons(() => from, () => t.plus(from, step).Where((a) => !(o.IsLt() ? t.order.LessThan(to, a) : t.order.GreaterThan(to, a))).Select((a) => t.Range(a, to, step)).ToStream.Join());
    }

    public Enumerator<A> SetMax(Option<A> max) {
      return enumerator(successor, predecessor, max, min, order, plus);
    }

    public Enumerator<A> SetMin(Option<A> min) {
      return enumerator(successor, predecessor, max, min, order, plus);
    }

#region Functions

    public static Enumerator<A> enumerator(Func<A, Option<A>> successor, Func<A, Option<A>> predecessor, Option<A> max, Option<A> min, Order<A> order, Func<A, long, Option<A>> plus) {
      return new Enumerator<A>(successor, predecessor, max, min, order, plus);
    }

    /// <summary>
    /// Takes |l| single steps, so the cost grows with the distance. It returns empty as soon as any
    /// step has no neighbour; for bytes, DefaultPlus(254, 3, ...) reaches 255 and then stops with
    /// empty.
    /// </summary>
    private static Option<A> DefaultPlus(A a, long l, Func<A, Option<A>> successor, Func<A, Option<A>> predecessor) {
      if (l == 0)
        return Option<A>.Some(a);
      else if (l < 0) {
        var s = a;
        for (var x = l; x < 0; x++) {
          var o = predecessor(s);
          if (o.IsEmpty) {
            return Option<A>.Empty;
          }
          else {
            s = o.Value;
          }
        }
        return Option<A>.Some(s);
      }
      else {
        var s = a;
        for (var x = l; x > 0; x--) {
          var o = successor(s);
          if (o.IsEmpty) {
            return Option<A>.Empty;
          }
          else {
            s = o.Value;
          }
        }
        return Option<A>.Some(s);
      }
    }

    public static Enumerator<A> enumerator(Func<A, Option<A>> successor, Func<A, Option<A>> predecessor, Option<A> max, Option<A> min, Order<A> order) {
      return enumerator(successor, predecessor, max, min, order, (a, l) => DefaultPlus(a, l, successor, predecessor));
    }

    public static Enumerator<A> enumerator(Func<A, Option<A>> successor, Func<A, Option<A>> predecessor, Order<A> order, Func<A, long, Option<A>> plus) {
      return enumerator(successor, predecessor, Option<A>.Empty, Option<A>.Empty, order, plus);
    }

    public static Enumerator<A> enumerator(Func<A, Option<A>> successor, Func<A, Option<A>> predecessor, Order<A> order) {
      return enumerator(successor, predecessor, Option<A>.Empty, Option<A>.Empty, order);
    }

#endregion
  }
}
