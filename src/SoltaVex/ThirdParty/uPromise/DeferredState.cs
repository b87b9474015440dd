/*
 * Pending is 0, Resolved 1 and Rejected 2. PromiseState swaps the last two.
 */
namespace SoltaVex.ThirdParty.uPromise
{
    public enum DeferredState
    {
        Pending = 0,
        Resolved = 1,
        Rejected = 2,
    }
}
