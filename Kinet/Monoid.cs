/*
 * Pairs a binary function with a zero value and folds lists and streams with them from either
 * side, starting the fold at the zero. Monoids builds ready instances by taking an operation from
 * Semigroups and adding its zero, e.g. 0 for addition, 1 for multiplication, false for disjunction
 * and true for conjunction. Its generic factories build a new instance for functions, lists,
 * streams and options on each call.
 */
using System;
using System.Text;

using static Kinet.Extension;

namespace Kinet
{
    public struct Monoid<A>
    {
        private readonly Func<A, A, A> f;
        private readonly A z;

        public Monoid(Func<A, A, A> f, A z)
        {
            this.f = f;
            this.z = z;
        }

        public A Append(A a1, A a2)
        {
            return f(a1, a2);
        }

        public Func<A, A, A> Apply => f;

        public Func<A, Func<A, A>> Curry => f.Curry();

        /// <summary>
        /// Built again from f on each read.
        /// </summary>
        public Semigroup<A> Semigroup => Semigroup<A>.semigroup(f);

        public A Zero => z;

        public A SumRight(List<A> x)
        {
            // With x = [1,2,3] and IntAddition this is 1+(2+(3+0)) = 6, while SumLeft groups from
            // the left as ((0+1)+2)+3, also 6.
            return x.FoldRight(f, z);
        }

        public A SumLeft(List<A> x)
        {
            return x.FoldLeft(f, z);
        }

        public A SumRight(Stream<A> x)
        {
            // A lambda inside a struct cannot capture this, so the instance is copied into a local
            // that the lambda can use.
            var t = this;
            // The stream fold passes thunks for the element and for the folded rest, and both are
            // called before f combines them.
            return x.FoldRight<A>((a, b) => t.f(a(), b()), () => t.z);
        }

        public A SumLeft(Stream<A> x)
        {
            return x.FoldLeft(f, z);
        }

        public static Monoid<A> monoid(Func<A, A, A> f, A z)
        {
            return new Monoid<A>(f, z);
        }

        public static Monoid<A> monoid(Semigroup<A> f, A z)
        {
            // Only the semigroup's function is kept.
            return new Monoid<A>(f.Apply, z);
        }
    }

    public static class Monoids
    {
        public static readonly Monoid<int>
            IntAddition =
                Monoid<int>.monoid(Semigroups.IntAddition, 0);

        public static readonly Monoid<int>
            IntMultiplication =
                Monoid<int>.monoid(
                    Semigroups.IntMultiplication,
                    1);

        public static readonly Monoid<long>
            LongAddition =
                Monoid<long>.monoid(
                    Semigroups.LongAddition,
                    0);

        public static readonly Monoid<long>
            LongMultiplication =
                Monoid<long>.monoid(
                    Semigroups.LongMultiplication,
                    1);

        public static readonly
            Monoid<bool>
            Disjunction =
                Monoid<bool>.monoid(
                    Semigroups.Disjunction,
                    false);

        public static readonly
            Monoid<bool> Conjunction =
                Monoid<bool>.monoid(
                    Semigroups.Conjunction,
                    true);

        public static readonly Monoid<string>
            String =
                Monoid<string>.monoid(
                    Semigroups.String,
                    string.Empty);

        /// <summary>
        /// The zero is one StringBuilder, created once with Monoids and shared by every use of this
        /// field.
        /// </summary>
        public static readonly Monoid<StringBuilder>
            StringBuilder =
                Monoid<StringBuilder>.monoid(
                    Semigroups.StringBuilder,
                    new StringBuilder());

        public static Monoid<Func<A, A>>
            Endo<A>()
        {
            // The identity function is the zero for composition.
            return Monoid<Func<A, A>>.monoid(
                Semigroups.Endo<A>(),
                i => i);
        }

        public static Monoid<Func<A>>
            Identity<A>(Monoid<A> m)
        {
            // The zero is a thunk that yields m.Zero when called.
            return Monoid<Func<A>>.monoid(
                Semigroups.Identity(m.Semigroup),
                () => m.Zero);
        }

        public static
            Monoid<Func<A, B>> Func<A, B>(
                Monoid<B> m)
        {
            // The zero ignores its input and returns m.Zero.
            return Monoid<Func<A, B>>.monoid(
                Semigroups.Func<A, B>(m.Semigroup),
                _ => m.Zero);
        }

        public static Monoid<List<A>> List<A>()
        {
            return Monoid<List<A>>.monoid(
                Semigroups.List<A>(),
                Kinet.List<A>.Empty);
        }

        public static
            Monoid<Stream<A>>
            Stream<A>()
        {
            return Monoid<Stream<A>>.monoid(
                Semigroups.Stream<A>(),
                Kinet.Stream<A>.Empty);
        }

        public static Monoid<Option<A>> Option<A>()
        {
            return Monoid<Option<A>>.monoid(
                Semigroups.Option<A>(),
                Kinet.Option<A>.Empty);
        }
    }
}
