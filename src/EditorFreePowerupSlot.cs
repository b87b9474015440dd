using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A <see cref="EditorFreePowerupSlot"/> displays the input field for an initial amount of a power-up.
/// </summary>
public class EditorFreePowerupSlot : MonoBehaviour
{
	public System.EventHandler<System.EventArgs>   onDataChange;

	[SerializeField]
	private PowerupType	_type;
	[SerializeField]
	private InputField 			_input;

	public PowerupType	type     { get { return _type; } }
	/// <summary>
	/// Reads through GetInt on the field; setting writes text without raising onDataChange.
	/// </summary>
	public int				amount   { get { return _input.GetInt(true); } set { _input.text = value.ToString(); } }

	#region Public Callbacks

	public void OnEndEdit()
	{
		// Listeners are told only when editing ends, not on each keystroke.
		Debug.Log("Free Powerup type[" + _type + "] set to amount[" + amount + "]");
		if (this.onDataChange != null) this.onDataChange(this, null);
	}

	#endregion
}
