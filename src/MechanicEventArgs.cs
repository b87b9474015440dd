using UnityEngine;

/// <summary>
/// Object used when raising an event pertaining to a mechanic.
/// </summary>
public class MechanicEventArgs : System.EventArgs
{
	/// <summary>
	/// Carries the mechanic an event is about.
	/// </summary>
	public MechanicEventArgs(EditorBoardMechanic mech)			{ mechanic = mech; }

	public EditorBoardMechanic  mechanic	{ get; private set; }

}
