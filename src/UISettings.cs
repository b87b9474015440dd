using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Icons that the HUD, dialogs and store show for currencies, board mechanics and objectives.
/// </summary>
[CreateAssetMenu(menuName = "Settings/UISettings", fileName = "UISettings")]
public class UISettings : ScriptableObject
{
	private static UISettings _instance;
	public static UISettings instance
	{
		get
		{
			if (_instance == null)
				_instance = Resources.Load<UISettings>("Data/Common/Settings/UISettings");
			return _instance;
		}
	}

	[System.Serializable]
	public class CurrencySprite
	{
		[SerializeField] private CurrencyType _type;
		[SerializeField] private Sprite _sprite;

		public CurrencyType type { get { return _type; } }
		public Sprite sprite { get { return _sprite; } }
	}

	/// <summary>
	/// Sprites are indexed by the mechanic's detail (its hits for mechanics with durability, else 0).
	/// </summary>
	[System.Serializable]
	public class SpaceMechanicSprites
	{
		[SerializeField] private MechanicType _type;
		[SerializeField] private List<Sprite> _sprites;

		public MechanicType type { get { return _type; } }
		public List<Sprite> sprites { get { return _sprites; } }
	}

	[SerializeField] private Sprite _scoreObjectiveIcon;
	[SerializeField] private List<CurrencySprite> _currencySprites = new List<CurrencySprite>();
	[SerializeField] private List<SpaceMechanicSprites> _spaceMechanicSprites = new List<SpaceMechanicSprites>();

	/// <summary>
	/// Stands for the goal of a level with no objectives: reaching the score.
	/// </summary>
	public Sprite scoreObjectiveIcon { get { return _scoreObjectiveIcon; } }

	/// <summary>
	/// Null when the type has no entry.
	/// </summary>
	public Sprite GetSpriteForCurrency(CurrencyType type)
	{
		CurrencySprite entry = _currencySprites.FirstOrDefault(x => x.type == type);
		return entry != null ? entry.sprite : null;
	}

	/// <summary>
	/// Null when the type has no entry.
	/// </summary>
	public List<Sprite> GetSpritesForSpaceMechanic(MechanicType type)
	{
		SpaceMechanicSprites entry = _spaceMechanicSprites.FirstOrDefault(x => x.type == type);
		return entry != null ? entry.sprites : null;
	}

	/// <summary>
	/// A MakeItem objective shows the item of its value; others show their mechanic's sprite for
	/// the objective's detail.
	/// </summary>
	public void SetSpriteForObjective(Image image, LevelObjective objective)
	{
		if (objective.spaceType == MechanicType.MakeItem)
			image.sprite = Main.instance.GetItemSpriteSet(objective.detail).normal;
		else
			image.sprite = GetSpritesForSpaceMechanic(objective.spaceType)[objective.detail];
	}
}
