/*
 * Defers a function until Value is first read, then caches the result; the volatile flag lets
 * later reads skip the lock.
 */
using System;

namespace Kinet
{
    public sealed class Lazy<A>
    {
        private A a;
        private readonly Func<A> aa;
        private volatile bool init;
        private readonly object sync = new object();

        private Lazy(Func<A> aa)
        {
            this.aa = aa;
        }

        public A Value =>
            init ?
                a :
                Eval();

        private A Eval()
        {
            lock (sync)
            {
                // Checked again under the lock, so concurrent first reads run aa once.
                if (!init)
                {
                    a = aa();
                    init = true;
                }
            }
            return a;
        }

        public static Lazy<A> Val(Func<A> f)
        {
            return new Lazy<A>(f);
        }
    }
}
