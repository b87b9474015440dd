/*
 * Shows one toolbox item with a value, a selection outline and an initial drop amount field.
 * Select raises onSelect before it shows the outline, and the drop amount is a field that mirrors
 * the input text after SetInitialDropAmount or UpdateInitialDropAmount.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// A <see cref="EditorItemDisplay"/> is an item that resides in the toolbox and is dragged onto a <see cref="EditorBoardSpace"/>.
/// </summary>
public class EditorItemDisplay : LevelEditorComponent
{
	public EventHandler<EditorItemDisplay, System.EventArgs> onSelect;

	[SerializeField]
	private int  _value;
	[SerializeField]
	private InputField _initialDropInput;
	    /// <summary>
	    /// Not serialized; Reset sets it to 0 while leaving the input text empty.
	    /// </summary>
	    private int  _initialDropAmount;
	[SerializeField]
	private GameObject _selectionOutline;

	public int value				{ get { return _value; } }
	public int initialDropAmount	{ get { return _initialDropAmount; } }

	#region Public Methods

	public void Reset()
	{
		_initialDropAmount = 0;
		_initialDropInput.text = string.Empty;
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

	public void SetInitialDropAmount(int amountToDrop)
	{
		_initialDropInput.text = amountToDrop.ToString();
		_initialDropAmount = amountToDrop;
	}

	public void UpdateInitialDropAmount()
	{
		int val;
		// Empty, unparsable or overflowing text such as "abc" becomes 0; parsed values go through
		// RestrictToRange with bounds 0 and 99999 before both the field and the text are
		// rewritten.
		if (int.TryParse(_initialDropInput.text, out val))
			RestrictToRange(ref val, 0, 99999);
		else
			val = 0;

		_initialDropAmount = val;
		_initialDropInput.text = val.ToString();

		DataChange();
	}

	#endregion
}
