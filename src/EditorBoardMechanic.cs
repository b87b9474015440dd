/*
 * Holds one mechanic placed on a board space: its type, an integer detail, the space it belongs
 * to, and an icon whose sprite follows the type and detail. Initialize picks the starting sprite
 * or detail, AddToSpace records the owning space, and SetDetail clamps the value, redraws the
 * icon, raises onDetailChange and reports a data change.
 */
using UnityEngine;

/// <summary>
/// A <see cref="EditorBoardMechanic"/> is an attachment or state associated with a <see cref="EditorBoardSpace"/>.
/// </summary>
public class EditorBoardMechanic : LevelEditorComponent
{
	/// <summary>
	/// Raised by SetDetail after the detail is stored and clamped; set to null in OnDestroy.
	/// </summary>
	public EventHandler<EditorBoardMechanic, System.EventArgs> onDetailChange;

	[SerializeField]
	private UnityEngine.UI.Image    _icon;
	[SerializeField]
	private Sprite[]				_iceSprites;
	[SerializeField]
	private Sprite[]				_mudSprites;
	[SerializeField]
	private Sprite[]				_rockSprites;
	[SerializeField]
	private Sprite					_collectorSprite;

	[SerializeField, ReadOnly]
	private MechanicType _type;
	[SerializeField, ReadOnly]
	private int			 _detail;

	[SerializeField]
	private EditorBoardSpace		_space;

	public MechanicType	type			{ get { return _type; } }
	public int			detail			{ get { return _detail; } }
	public EditorBoardSpace space		{ get { return _space; } }

	#region Public Methods



	/// <summary>
	/// A Spacer gets no icon change at all; only the other types set a sprite or detail here.
	/// </summary>
	public void Initialize(MechanicType type, int lastUsedDetail = -1)
	{
		_type = type;
		if (_type != MechanicType.Spacer)
		{
			if (_type.HasDurability() == true)
			{
				// The default lastUsedDetail of -1 starts durability mechanics at detail 1; any
				// other value goes through SetDetail, which clamps it for the three clamped types.
				SetDetail((lastUsedDetail != -1) ? lastUsedDetail : 1);
			}
			else if (_type == MechanicType.Collector)
			{
				_icon.sprite = _collectorSprite;
			}
			else
				_icon.sprite = UISettings.instance.GetSpritesForSpaceMechanic(_type)[0];
		}
	}

	void OnDestroy()
	{
		onDetailChange = null;
	}

	public void AddToSpace(EditorBoardSpace space)
	{
		_space = space;
	}

	/// <summary>
	/// Sets the detail value (duration, amount, etc...) associated with this mechanic.
	/// </summary>
	/// <param name="detail">Detail.</param>
	public void SetDetail(int detail)
	{
		// Only Breakable, Blocker and Clearable clamp to 1..3 and use sprite index detail - 1, so
		// a detail of 5 becomes 3 and shows the third sprite; other types keep the value as given.
		_detail = detail;

		if (_type == MechanicType.Breakable)
		{
			if (_detail < 1) _detail = 1;
			if (_detail > 3) _detail = 3;
			_icon.sprite = _iceSprites[_detail - 1];
		}
		else if (_type == MechanicType.Blocker)
		{
			if (_detail < 1) _detail = 1;
			if (_detail > 3) _detail = 3;
			_icon.sprite = _rockSprites[_detail - 1];
		}
		else if (_type == MechanicType.Clearable)
		{
			if (_detail < 1) _detail = 1;
			if (_detail > 3) _detail = 3;
			_icon.sprite = _mudSprites[_detail - 1];
		}

		if (onDetailChange != null) onDetailChange(this, null);

		DataChange();
	}

	#endregion
}
