/*
 * Declares a contract that returns the span produced by merging this span with the given last
 * span.
 */
namespace QUT.Gppg
{
    internal interface IMerge<TSpan>
    {
        TSpan Merge(TSpan last);
    }
}
