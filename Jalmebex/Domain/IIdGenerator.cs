/*
 * Declares a source of long identifiers, one per GetNextId call.
 */
namespace Jalmebex.Domain
{
    public interface IIdGenerator
    {
        long GetNextId();
    }
}
