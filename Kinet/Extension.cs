/*
 * Gathers extension methods that give DList, the Either projections, Func, Lazy, List, Option and
 * Stream the Select and SelectMany shapes that C# query syntax looks for, so several from clauses
 * can chain values of these types. Each three-argument SelectMany is built by calling the
 * two-argument SelectMany and mapping the inner result with Select, so each pair must stay
 * consistent. Further helpers wrap single values in these types, pair and combine functions, turn
 * thrown exceptions into Either, and convert between Option, Stream and functions by folding. Most
 * of the work is handed to the wrapped types' own Fold, FoldRight, Select and SelectMany.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Kinet
{
    public static class Extension
    {
        #region DList

        public static DList<B> Select<A, B>(
            this DList<A> k,
            Func<A, B> f)
        {
            // Maps by converting to the list form, mapping each element in order and converting
            // back, so the result keeps the original order.
            return k.ToList.Select(y => f(y)).ToDList;
        }

        public static DList<B> SelectMany<A, B>(
            this DList<A> k,
            Func<A, DList<B>> f)
        {
            // Each element's DList is turned into a list and the pieces are joined in input order,
            // e.g. [1,2] with x => [x, x*10] gives [1,10,2,20].
            return k.ToList.SelectMany(
                y => f(y).ToList).ToDList;
        }

        public static DList<C> SelectMany<A, B, C>(
            this DList<A> k,
            Func<A, DList<B>> p,
            Func<A, B, C> f)
        {
            // For each a, every b produced by p(a) is combined with that same a through f, which
            // is what lets a second from clause still see the first range variable.
            return k.SelectMany(
                a => p(a).Select(
                    b => f(a, b)));
        }

        #endregion

        #region Either

        public static Either<A, B> LeftValue<A, B>(
            this A a)
        {
            return Either<A, B>.Left(a);
        }

        public static Either<A, B> RightValue<A, B>(
            this B b)
        {
            return Either<A, B>.Right(b);
        }

        public static
            Either<A, X>.EitherRight Select<A, B, X>(
                this Either<A, B>.EitherRight r, Func<B, X> f)
        {
            // Acts on the right side only: a Right value goes through f, while a Left is carried
            // over unchanged with the right type moved from B to X. The new Either's right
            // projection is returned so a query can keep chaining.
            var e = r.EitherValue.IsRight ?
                Either<A, X>.Right(f(r.Value)) :
                Either<A, X>.Left(r.EitherValue.left.Value);

            return e.right;
        }

        public static Either<A, X>.EitherRight SelectMany
            <A, B, X>(
                this Either<A, B>.EitherRight r,
                Func<B, Either<A, X>.EitherRight> f)
        {
            // Right-side bind: f runs only when the value is Right and its Either is used whole,
            // so a Left returned by f ends the chain; an existing Left skips f.
            var e = r.EitherValue.IsRight ?
                f(r.Value).EitherValue :
                Either<A, X>.Left(r.EitherValue.left.Value);

            return e.right;
        }

        public static Either<A, Y>.EitherRight SelectMany
            <A, B, X, Y>(
                this Either<A, B>.EitherRight r,
                Func<B, Either<A, X>.EitherRight> p,
                Func<B, X, Y> f)
        {
            return r.SelectMany(b => p(b).Select(x => f(b, x)));
        }

        public static Either<X, B>.EitherLeft Select
            <A, B, X>(
                this Either<A, B>.EitherLeft r,
                Func<A, X> f)
        {
            // Mirror of the right projection: f maps only a Left value, a Right value is copied
            // over, and the left projection of the new Either is returned.
            var e = r.EitherValue.IsLeft ?
                Either<X, B>.Left(f(r.Value)) :
                Either<X, B>.Right(r.EitherValue.right.Value);

            return e.left;
        }

        public static Either<X, B>.EitherLeft SelectMany
            <A, B, X>(
                this Either<A, B>.EitherLeft r,
                Func<A, Either<X, B>.EitherLeft> f)
        {
            // Left-side bind: f runs only on a Left and its Either is kept whole, while a Right
            // passes through unchanged.
            var e = r.EitherValue.IsLeft ?
                f(r.Value).EitherValue :
                Either<X, B>.Right(r.EitherValue.right.Value);

            return e.left;
        }

        public static Either<Y, B>.EitherLeft SelectMany
            <A, B, X, Y>(
                this Either<A, B>.EitherLeft r,
                Func<A, Either<X, B>.EitherLeft> p,
                Func<A, X, Y> f)
        {
            return r.SelectMany(b => p(b).Select(x => f(b, x)));
        }

        #endregion

        #region Exception

        public static Either<Exception, A> TryCatch<A>(
            this Func<A> a)
        {
            try
            {
                // a runs here, at the call and not later; its result becomes Right and any thrown
                // Exception becomes Left, so the caller gets a value instead of an exception.
                return a().RightValue<Exception, A>();
            }
            catch (Exception e)
            {
                return e.LeftValue<Exception, A>();
            }
        }

        #endregion

        #region F

        public static Func<A, Tuple2<B, C>> And<A, B, C>(
            this Func<A, B> f,
            Func<A, C> g)
        {
            // Fans one input out to both functions, e.g. f = x => x + 1 and g = x => x * 2 map 3
            // to the pair (4, 6).
            return a => f(a).Pair(g(a));
        }

        public static Func<Tuple2<A, B>, Tuple2<C, D>> Product<A, B, C, D>(
            this Func<A, C> f, Func<B, D> g)
        {
            // Runs f on the first component and g on the second, each independently of the other.
            return ab => f(ab.a).Pair(g(ab.b));
        }

        public static Func<Tuple2<A, C>, Tuple2<B, C>> First<A, B, C>(
            this Func<A, B> f)
        {
            // Applies f to the first component only and passes the second through unchanged.
            return ac => f(ac.a).Pair(ac.b);
        }

        public static Func<Tuple2<C, A>, Tuple2<C, B>> Second
            <A, B, C>(
                this Func<A, B> f)
        {
            // The reverse of First: the first component passes through and f maps the second.
            return ca => ca.a.Pair(f(ca.b));
        }

        #endregion

        #region Function0

        public static Func<B> Select<A, B>(
            this Func<A> a,
            Func<A, B> f)
        {
            // Stays deferred: a is not called until the returned function is.
            return () => f(a());
        }

        public static Func<B> SelectMany
            <A, B>(
                this Func<A> a,
                Func<A, Func<B>> f)
        {
            // Unlike Select, this calls a at once, when SelectMany runs, and returns whatever
            // function f builds from that value.
            return f(a());
        }

        public static Func<C> SelectMany
            <A, B, C>(
                this Func<A> k,
                Func<A, Func<B>> p,
                Func<A, B, C> f)
        {
            return k.SelectMany(a => p(a).Select(b => f(a, b)));
        }

        #endregion

        #region Function1

        public static Func<A, C> Select<A, B, C>(
            this Func<A, B> f,
            Func<B, C> g)
        {
            // Mapping a function is composition: f runs first, then g on its result.
            return a => g(f(a));
        }

        public static Func<C, B> SelectMany<A, B, C>(
            this Func<C, A> f,
            Func<A, Func<C, B>> g)
        {
            // Reader-style bind: the same input goes to f and then to the function g builds, e.g.
            // f = x => x + 1 and g = y => x => y * x map 3 to 4 * 3 = 12.
            return a => g(f(a))(a);
        }

        public static Func<C, D> SelectMany
            <A, B, C, D>(
                this Func<C, A> f,
                Func<A, Func<C, B>> p,
                Func<A, B, D> k)
        {
            return f.SelectMany(b => p(b).Select(x => k(b, x)));
        }

        public static Func<B, A, C> Flip<A, B, C>(this Func<A, B, C> f)
        {
            // Only the argument order changes; f itself is called as before.
            return (b, a) => f(a, b);
        }

        public static Func<A, Func<B, C>> Curry<A, B, C>(
            this Func<A, B, C> f)
        {
            // Splits a two-argument function into one-argument steps, e.g. Curry of (a, b) => a -
            // b applied to 5 and then 2 gives 3.
            return a => b => f(a, b);
        }

        public static Func<A, C> Compose<A, B, C>(
            this Func<B, C> f,
            Func<A, B> g)
        {
            // g runs first and f second, the reverse order of Select.
            return a => f(g(a));
        }

        public static Func<A, Func<B>> Promote<A, B>(
            this Func<A, B> f)
        {
            // Each call returns a thunk; f runs only when that thunk is invoked, and again on
            // every invocation.
            return a => () => f(a);
        }

        #endregion

        #region Lazy

        public static Lazy<B> Select<A, B>(
            this Lazy<A> a,
            Func<A, B> f)
        {
            // The new Lazy reads a.Value only when its own Value is read.
            return Lazy<B>.Val(() => f(a.Value));

        }

        public static Lazy<B> SelectMany<A, B>(
            this Lazy<A> a,
            Func<A, Lazy<B>> f)
        {
            // Reads a.Value at once, so a is forced when SelectMany is called.
            return f(a.Value);
        }

        public static Lazy<C> SelectMany<A, B, C>(
            this Lazy<A> k,
            Func<A, Lazy<B>> p,
            Func<A, B, C> f)
        {
            return k.SelectMany(a => p(a).Select(b => f(a, b)));
        }

        public static Lazy<A> StrictLazy<A>(this A a)
        {
            // a is already evaluated; the Lazy only wraps it.
            return Lazy<A>.Val(() => a);

        }

        #endregion

        #region IEnumerable

        public static IEnumerable<T> Intersperse<T>(
            this IEnumerable<T> ts, T x)
        {
            // The flag puts the separator between elements only: [1,2,3] with 0 yields 1,0,2,0,3,
            // and an empty or one-element sequence gets no separator. Being an iterator, nothing
            // runs until enumeration.
            var first = true;
            foreach (var t in ts)
            {
                if (!first) yield return x;
                else first = false;
                yield return t;
            }
        }

        #endregion

        #region List

        public static List<A> ListValue<A>(this A a)
        {
            // A one-element list: a put in front of the empty list.
            return List<A>.Cons(a, List<A>.Empty);
        }

        public static List<int> To(this int from, int to)
        {
            // Builds by recursion, one call per element: 1.To(3) puts 1 in front of 2.To(3), and
            // so on until 4 > 3 returns Empty, giving [1,2,3]. If from > to at the start, the list
            // is empty.
            return
                from > to
                    ?
                List<int>.Empty
                    :
                from + To(from + 1, to);
        }

        public static
            List<C> SelectMany<A, B, C>(
                this List<A> ps,
                Func<A, List<B>> p,
                Func<A, B, C> f)
        {
            return ps.SelectMany(
                a => p(a).Select(b => f(a, b)));
        }

        #endregion

        #region Option

        public static Option<A> OptionValue<A>(this A a)
        {
            return Option<A>.Some(a);
        }

        public static Option<A> Flatten<A>(
            this Option<Option<A>> a)
        {
            // Binding with the identity removes one level: Some(Some x) gives Some x, and both
            // Some(None) and None give None.
            return a.SelectMany(k => k);
        }

        public static Func<A, Option<B>> SequenceFunc
            <A, B>(
                this Option<Func<A, B>> k)
        {
            // The option is checked on each call, so None yields a function that returns None for
            // every input.
            return a => k.Select(f => f(a));
        }

        public static Stream<Option<A>> SequenceStream<A>(
            this Option<Stream<A>> k)
        {
            // Some(s) wraps each element of s in Some; None gives a one-element stream holding an
            // empty Option, not an empty stream.
            return k.Fold(s => s.Select(z => z.OptionValue()),
                                () => Option<A>.Empty.StreamValue());
        }

        public static Option<B> Select<A, B>(
            this Option<A> k, Func<A, B> f)
        {
            // Fold takes the Some branch first and the empty branch second; Select and SelectMany
            // here rely on that order.
            return k.Fold(
                a => Option<B>.Some(f(a)),
                () => Option<B>.Empty);
        }

        public static Option<B> SelectMany
            <A, B>(
                this Option<A> k,
                Func<A, Option<B>> f)
        {
            return k.Fold(
                f,
                () => Option<B>.Empty);
        }

        public static Option<C> SelectMany
            <A, B, C>(
                this Option<A> k,
                Func<A, Option<B>> p,
                Func<A, B, C> f)
        {
            return k.SelectMany(a => p(a).Select(b => f(a, b)));
        }

        #endregion

        #region Product

        public static Tuple2<A, B> Pair
            <A, B>(
                this A a,
                B b)
        {
            return Tuple2<A, B>.tuple2(a, b);
        }

        public static Tuple3<A, B, C> Triple
            <A, B, C>(
                this A a,
                B b,
                C c)
        {
            return Tuple3<A, B, C>.tuple3(a, b, c);
        }

        public static Tuple3<A, B, C> Triple
            <A, B, C>(
                this A a,
                Tuple2<B, C> bc)
        {
            return Tuple3<A, B, C>.tuple3(a, bc.a, bc.b);
        }

        #endregion

        #region Stream

        public static Stream<A> StreamValue<A>(this A a)
        {
            // Head and tail are thunks; here both return fixed values, giving a one-element
            // stream.
            return Stream<A>.Cons(() => a, () => Stream<A>.Empty);
        }

        public static Stream<A> Join<A>(this Stream<Stream<A>> a)
        {
            return a.SelectMany(z => z);
        }


        public static Stream<A> StreamRepeat<A>(this A a)
        {
            // The stream never ends: the tail thunk rebuilds it only when read, so it has to be
            // cut, as with Take, before being walked to the end.
            return Stream<A>.Cons(() => a, () => a.StreamRepeat());
        }

        public static Stream<A> StreamReplicate<A>(this A a, int n)
        {
            // Take bounds the endless repeat, e.g. 'x'.StreamReplicate(3) gives x, x, x.
            return a.StreamRepeat().Take(n);
        }


        public static Stream<A> Flatten<A>(this Stream<Stream<A>> a)
        {
            return a.SelectMany(k => k);
        }

        public static Func<A, Stream<B>> SequenceFunc
            <A, B>(
                this Stream<Func<A, B>> fs)
        {
            // Folds from the right, starting from a function that returns an empty stream. Each
            // step applies the current function and the rest to the same input and puts the result
            // in front, so input x gives f1(x), f2(x) and so on in order.
            return fs.FoldRight<Func<A, Stream<B>>>((a, b) => a().SelectMany(t => b().Select(u => Stream<B>.Cons(() => t, () => u))),
                                           () => _ => Stream<B>.Empty);
        }

        public static Option<Stream<A>> SequenceOption<A>(
            this Stream<Option<A>> s)
        {
            // An empty stream gives Some of an empty stream, each Some element is put in front of
            // the rest, and any None makes the whole result None, e.g. [Some 1, Some 2] gives Some
            // [1,2] and [Some 1, None] gives None.
            return s.FoldRight<Option<Stream<A>>>((a, b) =>
                a().SelectMany(aa => b().Select(bb => Stream<A>.Cons(() => aa, () => bb))),
                () => Stream<A>.Empty.OptionValue());
        }

        public static Stream<A> StreamUnfold<A, B>(
            this B b,
            Func<B, Option<Tuple2<A, B>>> f)
        {
            // f returns None to end the stream, or Some of a value and the next seed. Only the
            // first step runs now and the rest when the tail is read, e.g. seed 1 with n => n <= 3
            // ? Some(n, n + 1) : None gives 1, 2, 3.
            return f(b).Fold(ab => Stream<A>.Cons(() => ab.a, ()
                        => ab.b.StreamUnfold(f)),
                             () => Stream<A>.Empty);
        }

        public static Stream<char> AsStream(this string s)
        {
            var z = Stream<char>.Empty;
            // Walks backwards, so each character goes in front of the part built so far and the
            // stream keeps the string's order; an empty string gives Empty.
            for (var i = s.Length - 1; i >= 0; i--)
            {
                z = s[i] + z;
            }
            return z;
        }

        #endregion

        #region Other

        public static Ordering IntOrdering(this int n)
        {
            // Only the sign counts, e.g. -7 gives LT, 0 gives EQ and 12 gives GT.
            return n < 0 ? Ordering.LT : n > 0 ? Ordering.GT : Ordering.EQ;
        }

        public static Option<A> OrSome<A>(
            this Boolean c,
            Func<A> some)
        {
            // Gives Empty when c is true and Some otherwise; some is called only in the Some case.
            return c ?
                Option<A>.Empty :
                Option<A>.Some(some());
        }

        public static Option<A> OrNone<A>(
            this Boolean c,
            Func<A> some)
        {
            // The opposite choice: Some when c is true, and some is again called only then.
            return c ?
                Option<A>.Some(some()) :
                Option<A>.Empty;
        }

        public static bool IsLt(this Ordering o)
        {
            return o == Ordering.LT;
        }

        public static bool IsGt(this Ordering o)
        {
            return o == Ordering.GT;
        }

        public static bool IsEq(this Ordering o)
        {
            return o == Ordering.EQ;
        }

        #endregion
    }
}
