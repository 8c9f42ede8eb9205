/*
 * Positions of a traversal stop; NotSpecified is the zero default.
 */
namespace Jalmebex.View.Controls
{
    public enum TraversalStop
    {
        NotSpecified,
        Start,
        Middle,
        End
    }
}
