using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A <see cref="EditorMechanicDetailsDisplay"/> allows configuration of the detail attribute of the specified BoardMechanic.
/// </summary>
public class EditorMechanicDetailsDisplay : LevelEditorComponent
{
	[SerializeField]
	private InputField _detailInput;
	[SerializeField]
	private Text	   _detailLabel;

	private EditorBoardMechanic _mechanic;

	private int _detailMin;
	private int _detailMax;

	public EditorBoardMechanic mechanic { get { return _mechanic; } }

	#region Public Methods

	public void Initialize(EditorBoardMechanic mech)
	{
		_mechanic = mech;

		// Gem-based mechanics take an amount of 0..99999; durable ones take a durability of 1..3.
		if (_mechanic.type.RequiresGems())
		{
			_detailInput.text = _mechanic.detail.ToString();
			_detailLabel.text = "Amount Required";

			_detailMin = 0;
			_detailMax = 99999;
		}
        else if (_mechanic.type.HasDurability())
		{
			_detailInput.text = _mechanic.detail.ToString();
			_detailLabel.text = "Durability";

			_detailMin = 1;
			_detailMax = 3;
		}
	}

	public void AdjustDetail(int adjustment)
	{
		int val;
		// On unparsable text val is left at 0 by TryParse, and OnDetailChange then clamps it to the detail range.
		if (int.TryParse(_detailInput.text, out val))
		{
			val += adjustment;
			RestrictToRange(ref val, _detailMin, _detailMax);
		}

		_detailInput.text = val.ToString();
		this.OnDetailChange();

		DataChange();
	}

	#endregion

	#region Public Callbacks

	public void OnDetailChange()
	{
		int val;
		//	if can parse input for some reason
		if (int.TryParse(_detailInput.text, out val))
		{
            //	restrict value to allowed range
            RestrictToRange(ref val, _detailMin, _detailMax);
        }
        else
            val = 0;

        //	change input text - in case value is restricted
        _detailInput.text = val.ToString();
		//	change space mechanic detail
		_mechanic.SetDetail(val);

		DataChange();
	}

	#endregion
}
