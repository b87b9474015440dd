/*
 * Shows one mechanic type's objective setting: a toggle for whether it counts as an objective and
 * an input for the required amount, bounded by the total placed on the board.
 * UpdateMechanicCountLabel stores the total and re-clamps the input through UpdateObjectiveCount,
 * and completionAmount falls back to the total when no count is set.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Shows the current limit or currently selected value, often used with <see cref="InputField"/>.
/// </summary>
public class EditorMechanicDisplay : LevelEditorComponent
{
	public EventHandler<EditorMechanicDisplay, System.EventArgs> onAmountChange;
	public EventHandler<EditorMechanicDisplay, System.EventArgs> onSelect;

	[SerializeField]
	private MechanicType _type;

	[SerializeField]
	private Toggle     _toggle;
	[SerializeField]
	private InputField _input;
	[SerializeField]
	private Text       _amountLabel;
	[SerializeField]
	private GameObject _selectionOutline;

	private int  _amountTotal;
	private int  _objectiveCount;
	private bool _isObjective = true;

	public MechanicType type			{ get { return _type; } }
	public int			amountTotal		{ get { return _amountTotal; } }
	public bool			isObjective		{ get { return _isObjective; } }
	public int			objectiveCount	{ get { return _objectiveCount; } }
	/// <summary>
	/// An objective count of 0 means all placed: a total of 12 with count 0 gives 12, and count 5
	/// gives 5.
	/// </summary>
	public int			completionAmount{ get { return _objectiveCount == 0 ? _amountTotal : _objectiveCount; } }

	#region Public Methods

	public void Reset()
	{
		_toggle.isOn = true;
		// Syncs _isObjective and the input's interactivity with the toggle that was just turned
		// on.
		this.ToggleObjectiveStatus();

		this.UpdateMechanicCountLabel(0);

		_objectiveCount = 0;
		// Written last so the text reads "0" after the count label reset.
		_input.text = "0";
	}

	public void Deselect()
	{
		_selectionOutline.SetActive(false);
	}

	public void Select()
	{
		if (this.onSelect != null) this.onSelect(this, null);
		_selectionOutline.SetActive(true);
	}

	public void SetObjectiveStatus(bool on)
	{
		_toggle.isOn = on;
		// Only sets the toggle and raises onAmountChange; _isObjective changes when
		// ToggleObjectiveStatus runs.
		if (this.onAmountChange != null) this.onAmountChange(this, null);
	}

	public void SetRequirement(int amount)
	{
		// Sets the text only; _objectiveCount changes on the next UpdateObjectiveCount.
		_input.text = amount.ToString();
	}

	public void ToggleObjectiveStatus()
	{
		_isObjective = _toggle.isOn;
		_input.interactable = _isObjective;
		if (onAmountChange != null) onAmountChange(this, null);

		DataChange();
	}

	public void UpdateMechanicCountLabel(int count)
	{
		_amountTotal = count;
		_amountLabel.text = " / " + _amountTotal;

		// A lower total pulls the requirement down: a count of 8 with a new total of 5 becomes 5.
		UpdateObjectiveCount();
	}
	public void UpdateObjectiveCount()
	{
		int val;
		if (int.TryParse(_input.text, out val))
		{
			RestrictToRange(ref val, 0, _amountTotal);
		}
		else
			val = 0;

		_objectiveCount = val;
		_input.text = val.ToString();

		DataChange();
	}

	#endregion
}
