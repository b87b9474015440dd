/*
 * Lists the ways a sequence moves between shots: a cut, a pan or a custom transition.
 */
namespace SoltaVex.Hatched.Features.Sequences.Actions
{
    public enum ShotTransition
    {
        Cut = 0,
        Pan = 1,
        Custom = 2,
    }
}
