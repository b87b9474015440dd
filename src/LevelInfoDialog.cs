/*
 * Shows a level's info dialog with an animated character that lands into it, the level's earned
 * stars, objective icons and high score. Initialize builds the character, orders its face, body
 * and fx next to the modal blocker and attaches them to this dialog; OnDestroy later undoes both.
 * Play and back presses are ignored once closing has started. Closing plays the character's exit
 * clip alongside the pop transition.
 */
using Hatched;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfoDialog : AnimatedDialog, IBackButtonReceiver
{
	public Action onCancel;
	public Action onPlay;
	
	[SerializeField] private Transform _panel;
	[SerializeField] private Transform _dragonContainer;
	[SerializeField] private StarsPanel _starsPanel;
	[SerializeField] private TextMeshProUGUI _levelText;
	[SerializeField] private Transform _goalIconsContainer;
	[SerializeField] private GameObject _goalPrefab;
	[SerializeField] private GameObject _highScorePanel;
	[SerializeField] private TextMeshProUGUI _highScoreText;
	
	private RoostCharacter _dragon;
	
	private bool _isClosing;
	
	protected override void Start()
	{
		//Override this so we don't animate the panel (we want to animate it with the character)
	}
	
	public void Initialize(Level level)
	{
		var levelState = level.levelState;
		
		// A new character is created for each dialog and placed at the container's origin.
		_dragon = new GameObject("RoostCharacter").AddComponent<RoostCharacter>();
		_dragon.Initialize(World.firstWorld.LoadWorldBundle(), _dragonContainer);
		_dragon.transform.SetParent(_dragonContainer, true);
		_dragon.transform.localPosition = Vector3.zero;
		
		// Moves every transform in the character's hierarchy to the dialog's layer; fx is later
		// switched to the UI layer.
		foreach (Transform t in _dragon.GetComponentsInChildren<Transform>())
		{
			t.gameObject.layer = this.gameObject.layer;
		}
		
		// Orders the face just after the modal blocker, the body before the face, and the fx
		// before the body.
		LayerManager.instance.InsertAfter(DialogManager.instance.modalBlockerGameObject, _dragon.face);
		LayerManager.instance.InsertBefore(_dragon.body, _dragon.face);
		LayerManager.instance.InsertBefore(_dragon.fx, _dragon.body, true);
		
		// Ties the three parts to this dialog; OnDestroy detaches them again.
		DialogManager.instance.AttachToDialog(_dragon.face, this.gameObject);
		DialogManager.instance.AttachToDialog(_dragon.body, this.gameObject);
		DialogManager.instance.AttachToDialog(_dragon.fx, this.gameObject);
		
		_dragon.fx.gameObject.SetLayerOfHierarchy(LayerMask.NameToLayer("UI"));
		
		// Started before the rest of setup; its first yield puts off the entry clip to the end of
		// the frame, after Open has run.
		StartCoroutine(BillyLandCoroutine(level));
		
		// The panel starts at the completed difficulty, and the landing callback fills it.
		_starsPanel.Initialize(levelState.completedDifficulty);
		
		//Text
		_levelText.text = GameLocalizationSettings.main.levelOnlyDisplay.FormatLocalized(level.displayNumber);
		
		//Goal Icons...
		foreach (LevelObjective goal in level.objectives)
		{
			// One icon per objective, each sprite chosen by UISettings for that objective.
			GameObject obj = GameObject.Instantiate(_goalPrefab);
			obj.transform.SetParent(_goalIconsContainer.transform, false);
			
			UISettings.instance.SetSpriteForObjective(obj.transform.GetChild(0).GetComponent<Image>(), goal);
		}
		
		//If no goals, show single icon
		if (level.objectives.Count == 0)
		{
			// A level with no objectives still shows one icon, the score objective icon.
			GameObject obj = GameObject.Instantiate(_goalPrefab);
			obj.transform.SetParent(_goalIconsContainer.transform, false);
			
			obj.transform.GetChild(0).GetComponent<Image>().sprite = UISettings.instance.scoreObjectiveIcon;
		}
		
		// The panel is hidden for a zero high score, though the text is set either way.
		_highScorePanel.SetActive(levelState.highScore > 0);
		_highScoreText.text = levelState.highScore.ToString();
		
		//Show
		Open(TransitionStyle.Pop);
	}
	
	private IEnumerator BillyLandCoroutine(Level level)
	{
		yield return new WaitForEndOfFrame();
		
		// Fills the stars only once LevelInfo_In finishes, passing the completed difficulty as
		// both arguments.
		_dragon.Play("LevelInfo_In",
			delegate
			{
				_starsPanel.FillStars(level.levelState.completedDifficulty, level.levelState.completedDifficulty, null, null);
			});
	}
	
	/// <summary>
	/// Undoes the dialog attachments and the face, body and fx layer entries made in Initialize.
	/// </summary>
	private void OnDestroy()
	{
		DialogManager.instance.DetachFromDialog(_dragon.face, this.gameObject);
		DialogManager.instance.DetachFromDialog(_dragon.body, this.gameObject);
		DialogManager.instance.DetachFromDialog(_dragon.fx, this.gameObject);
		
		LayerManager.instance.RemoveObject(_dragon.face);
		LayerManager.instance.RemoveObject(_dragon.body);
		LayerManager.instance.RemoveObject(_dragon.fx);
	}
	
	public void HandlePlayPressed()
	{
		if (!_isClosing && onPlay != null){onPlay();}
	}
	
	public void HandleCancelPressed()
	{
		if (onCancel != null){onCancel();}
		Close();
	}
	
	public new void Close(Action onComplete = null)
	{
		// Set first so play and back presses during the exit are ignored.
		_isClosing = true;
		_dragon.Play("LevelInfo_Out", null);
		// Hands off to the overload taking a transition style, using Pop; this method hides the
		// inherited Close with new.
		Close(TransitionStyle.Pop, onComplete);
	}
	
	public void OnBackButtonPressed()
	{
		if (!_isClosing)
		{
			// Back acts as cancel, but only while not already closing.
			HandleCancelPressed();
		}
	}
}
