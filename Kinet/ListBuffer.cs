/*
 * Builds a List by appending at its end in constant time, linking each new node in by changing the
 * previous last node's tail. ToList hands out the built nodes themselves and marks them exported,
 * and the next Snoc first copies them, so a list that was already returned is not changed by later
 * appends. An enumerator walks the nodes from the head that was current when it was made.
 */
using System.Collections;
using System.Collections.Generic;

using static Kinet.Extension;

namespace Kinet
{
    public sealed class ListBuffer<A> : IEnumerable<A>
    {
        private bool exported;
        private List<A> start = List<A>.Empty;
        /// <summary>
        /// Last node of start; it has meaning only while start is not empty.
        /// </summary>
        private List<A> tail;

        private ListBuffer()
        {
        }

        IEnumerator<A> IEnumerable<A>.GetEnumerator()
        {
            return Enumerate();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Enumerate();
        }

        public ListBuffer<A> Snoc(A a)
        {
            // Copying first keeps a list already returned by ToList from seeing this append.
            if (exported) Copy();
            var n = a.ListValue();
            if (start.IsEmpty)
                start = n;
            else
                tail.UnsafeTailUpdate(n);
            tail = n;
            return this;
        }

        private void Copy()
        {
            if (start.IsNotEmpty)
            {
                var node = start;
                var end = tail;
                start = List<A>.Empty;
                // Cleared before the Snoc calls below, or each Snoc would call Copy again.
                exported = false;
                // Rebuilds every node from start through end as new nodes, which also sets start
                // and tail again.
                while (!ReferenceEquals(node, end))
                {
                    Snoc(node.Head);
                    node = node.Tail;
                }
                Snoc(end.Head);
            }
        }

        public ListBuffer<A> Append(List<A> a)
        {
            for (var x = a; x.IsNotEmpty; x = x.Tail)
                Snoc(x.Head);
            return this;
        }

        public List<A> ToList()
        {
            // An empty list has no nodes that a later append could change, so it is not marked.
            exported = start.IsNotEmpty;
            return start;
        }

        public static ListBuffer<A> Empty()
        {
            return new ListBuffer<A>();
        }

        private ListBufferEnumerator Enumerate()
        {
            return new ListBufferEnumerator(this);
        }

        private class ListBufferEnumerator : IEnumerator<A>
        {
            private readonly List<A> o;
            private List<A> a;
            private bool atStart = true;

            public ListBufferEnumerator(ListBuffer<A> buffer)
            {
                // Takes the head node now; Reset goes back to this node, not to the buffer's
                // current start.
                this.o = buffer.start;
            }

            public void Dispose()
            {
            }

            public void Reset()
            {
                atStart = true;
            }

            public bool MoveNext()
            {
                if (atStart)
                {
                    a = o;
                    atStart = false;
                }
                else
                    a = a.Tail;
                return !a.IsEmpty;
            }

            A IEnumerator<A>.Current => a.Head;

            public object Current => a.Head;
        }
    }
}
