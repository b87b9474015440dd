/*
 * Transition styles that TransitionShot passes to the delegate's TransitionShot call.
 */
namespace SoltaVex.Hatched.Features.Sequences.Actions {
	public enum ShotTransition
	{
		Cut,
		CustomCurve,
		EaseIn
	}
}
