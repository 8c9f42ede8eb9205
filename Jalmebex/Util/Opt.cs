/*
 * Builds a Kinet Option that is empty for null and otherwise holds the value.
 */
using Kinet;

namespace Jalmebex.Util
{
    public class Opt
    {
        public static Option<A> make<A>(A a) {
            return a != null ? Option<A>.Some(a) : Option<A>.Empty;
        }
    }
}
