/*
 * Fills a level start dialog with the title, peak notice, earned stars, move limit, high score,
 * goal icons and free powerups. Start or cancel runs its callback and then destroys the dialog;
 * back acts as cancel.
 */
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelStartDialog : MonoBehaviour, IBackButtonReceiver
{
	[SerializeField] private TextMeshProUGUI _title;
	[SerializeField] private GameObject _peakLevelMessage;
	[SerializeField] private StarsPanel _starsPanel;
	[SerializeField] private TextMeshProUGUI _highScore;
	[SerializeField] private TextMeshProUGUI _moveLimit;
	
	[SerializeField] private List<Image> _goalTypeDisplays;
	
	[SerializeField] private GameObject _freePowerupsContainer;
	[SerializeField] private List<LevelStartPowerupDisplay> _freePowerupDisplays;
	
	[SerializeField] private Sprite _scoreOnlySprite;
	
	public Action onStartPressed;
	public Action onCancelPressed;
	
	public void Initialize(Level level)
	{
		var levelState = level.levelState;
		
		_title.text = level.ToString();
		_peakLevelMessage.SetActive(level.isPeak);
		
		// The move limit always comes from the first difficulty entry.
		LevelDifficultySetting difficultyInfo = level.difficulties[0];
		
		_starsPanel.Initialize(levelState.completedDifficulty);
		_moveLimit.text = string.Format("{0}", difficultyInfo.limit);
		_highScore.text = string.Format("{0}", levelState.highScore);
		
		//Goals
		List<Sprite> iconSprites = new List<Sprite>();
		// With no objectives, a single score-only sprite stands in for the goals.
		if (level.objectives.Count == 0)
		{
			iconSprites.Add(_scoreOnlySprite);
		}
		else
		{
			foreach (var goal in level.objectives)
			{
				// MakeItem goals use the item sprite for the goal's detail; other mechanics index
				// that mechanic's sprite list by detail.
				if (goal.spaceType == MechanicType.MakeItem){iconSprites.Add(Main.instance.GetItemSpriteSet(goal.detail).normal);}
				else
				{
					iconSprites.Add(UISettings.instance.GetSpritesForSpaceMechanic(goal.spaceType)[goal.detail]);
				}
			}
		}
		
		// Declared outside the loop so the next loop hides the leftover slots. Example: 2 sprites
		// and 4 slots shows slots 0 and 1 and hides 2 and 3; sprites past the slot count are
		// dropped.
		int i = 0;
		for (i = 0; i < iconSprites.Count && i < _goalTypeDisplays.Count; i++)
		{
			_goalTypeDisplays[i].gameObject.SetActive(true);
			_goalTypeDisplays[i].sprite = iconSprites[i];
		}
		
		//Disable the rest
		for (; i < _goalTypeDisplays.Count; i++)
		{
			_goalTypeDisplays[i].gameObject.SetActive(false);
		}
		
		//Free items
		_freePowerupsContainer.SetActive(level.freePowerups.Count > 0);
		
		// Slot setup is skipped when there are no free powerups, since the whole container is
		// hidden.
		if (_freePowerupsContainer.activeSelf)
		{
			for (i = 0;
				i < level.freePowerups.Count &&
				i < _freePowerupDisplays.Count;
				i++)
			{
				_freePowerupDisplays[i].Initialize(level.freePowerups[i]);
				_freePowerupDisplays[i].gameObject.SetActive(true);
			}
			
			// Hides slots past the powerup count, as with the goal slots.
			for (; i < _freePowerupDisplays.Count; i++)
			{
				_freePowerupDisplays[i].gameObject.SetActive(false);
			}
		}
	}
	
	public void HandleStartPressed()
	{
		if (onStartPressed != null){onStartPressed();}
		
		Destroy(this.gameObject);
	}
	
	public void HandleCancelPressed()
	{
		if (onCancelPressed != null){onCancelPressed();}
		
		Destroy(this.gameObject);
	}
	
	public void OnBackButtonPressed()
	{
		HandleCancelPressed();
	}
}
