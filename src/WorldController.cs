/*
 * Sets up and runs the world map screen. Initialize, or TestInitialize with a given World, places
 * the world prefab under the root, and both then call SharedInitialization. That method pairs
 * level nodes with the world's levels by index, fills _levelNodeLookup, puts the player at the
 * current level's path distance, prepares the intro or centres the view, and builds the
 * home-button dragon. ProcessNodes then either plays the first-visit intro or shows progress
 * feedback, and may walk the player to a newly unlocked level. Player moves go through
 * RunPlayerCoroutine so one runs at a time, and OnDestroy releases the dragon's layers and the
 * static event subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// Handles loading the world bundle, spawning in all the WorldNode components and the WorldPath object, 
/// as well as displaying the player character in the correct place.
public class WorldController : MonoBehaviour {
	[SerializeField] private GameObject _playerPrefab = null;

	[SerializeField] private Transform _worldRoot = null;						// Object containing all backgrounds/levelnodes/player.
	[SerializeField] private WorldPageScroller _scroller = null;				// Object containing WorldPage components and controls world scrolling.

	[SerializeField] private Camera _worldCamera = null;						// Used for activating intro anims.

	[SerializeField] private ScreenNavigationButton _homeButton = null;			// Used for the dragon.

	[SerializeField] private WorldIntroSettings _introSettings = null;

	/// <summary>
	/// Maps each Level to its node, the egg node included; lookups by indexer throw
	/// KeyNotFoundException for a level that has no node.
	/// </summary>
	private Dictionary<Level, LevelNodeBase> _levelNodeLookup;
	private World _currentWorld;
	private WorldPrefabInfo _instantiatedWorldPrefab;
	/// <summary>
	/// Player marker parented under the path object beside the level nodes; it is moved by changing
	/// its distance value.
	/// </summary>
	private WorldPathChild _player;

	// References to display the dragon on the home button
	private GameObject _dragonContainer = null;
	private GameObject _dragonObj = null;
	/// <summary>
	/// Dragon shown in the home button; created in SharedInitialization, and its sorting layers are
	/// released in OnDestroy.
	/// </summary>
	private RoostCharacter _dragon = null;
	[SerializeField] private float _worldMoveSpeed = 5f;
	[SerializeField] private Vector2 _roostDragonOffset = new Vector2(-.982f, -.266f);
	[SerializeField] private Vector2 _powerupDragonOffset = new Vector2(-.619f, -.091f);
	[SortingLayer, Header("Home Button Dragon"), SerializeField] private SortingLayerSetting _dragonLayer;

	/// <summary>
	/// The current player move, kept so that RunPlayerCoroutine can stop it before starting
	/// another.
	/// </summary>
	private Coroutine _playerCoroutine;

	public string worldName {
		// Read by WorldPageScroller's error reports, so _currentWorld must already be set.
		get { return _currentWorld.bundleName; }
	}

	public void Initialize() {
		// Does nothing while the game is still launching.
		if (GameLauncher.isLaunching)
			return;

		// The world comes from the player's saved location, so that level needs a node in the
		// prefab or the distance lookup in SharedInitialization throws.
		_currentWorld = PlayerProgress.instance.playerLocation.level.world;

		_instantiatedWorldPrefab = Instantiate(_currentWorld.LoadWorldBundle().worldPrefab.gameObject).GetComponent<WorldPrefabInfo>();
		_instantiatedWorldPrefab.transform.SetParent(_worldRoot, false);
		// The intro runs only for a world that has not yet been visited.
		SharedInitialization(!_currentWorld.worldState.hasBeenVisited);
	}

	public void TestInitialize(World world, bool instantiatePrefab = false) {
		_currentWorld = world;
		if (instantiatePrefab) {
			_instantiatedWorldPrefab = Instantiate(_currentWorld.LoadWorldBundle().worldPrefab.gameObject).GetComponent<WorldPrefabInfo>();
			_instantiatedWorldPrefab.transform.SetParent(_worldRoot, false);
		}
		else {
			// Without instantiation, the first child of the root must already carry
			// WorldPrefabInfo.
			_instantiatedWorldPrefab = _worldRoot.GetChild(0).GetComponent<WorldPrefabInfo>();
		}

		SharedInitialization(!_currentWorld.worldState.hasBeenVisited);
	}

	void SharedInitialization(bool isIntro) {
		var playerObj = Instantiate(_playerPrefab);
		playerObj.transform.SetParent(_instantiatedWorldPrefab.path.transform, false);
		_player = playerObj.GetComponent<WorldPathChild>();

		_levelNodeLookup = new Dictionary<Level, LevelNodeBase>();

		if (_currentWorld.levels.Count != _instantiatedWorldPrefab.levelNodes.Count)
			Debug.LogError("The current world data and the current world prefab have different level counts!");

		var i = 0;

		var hasRewardChanged = false;

		// Node i is paired with level i. Take stops at the level count, so extra nodes stay
		// uninitialised and a shorter node list leaves later levels without nodes; the count check
		// above only logs the mismatch.
		foreach (var node in _instantiatedWorldPrefab.levelNodes.Take(_currentWorld.levels.Count)) {
			var curLevel = _currentWorld.levels[i];

			node.Initialize(curLevel);

			// Becomes true once any level's completed difficulty differs from its previous value,
			// and stays true; the egg node receives this flag.
			hasRewardChanged = hasRewardChanged || curLevel.levelState.completedDifficulty != curLevel.levelState.previousCompletedDifficulty;
			
			node.onTap += BuildHandleOnTapLevel(node);
			// A level appearing twice would make Add throw.
			_levelNodeLookup.Add(node.level, node);

			++i;
		}

		_instantiatedWorldPrefab.eggLevelNode.Initialize(_currentWorld, _worldCamera, hasRewardChanged);
		_instantiatedWorldPrefab.eggLevelNode.onTap += BuildHandleOnTapLevel(_instantiatedWorldPrefab.eggLevelNode);
		_levelNodeLookup.Add(_instantiatedWorldPrefab.eggLevelNode.level, _instantiatedWorldPrefab.eggLevelNode);

		// The player starts at the distance of the WorldPathChild above the node for the saved
		// level.
		_player.distance = _levelNodeLookup[PlayerProgress.instance.playerLocation.level].GetComponentInParent<WorldPathChild>().distance;

		_scroller.Initialize();

		// The intro centres on the egg with the scroll limits off; otherwise the player is centred
		// and the scroll is clamped.
		if (isIntro)
			WorldIntroSequenceInitialization();
		else
			_scroller.CenterOnObject(_player.gameObject, false);

		// Set edges
		var worldCamBounds = CameraExtensions.OrthographicBounds(Camera.main);

		// The edge containers move to the camera's left and right view edges, so the background
		// edges follow the screen width.
		_instantiatedWorldPrefab.bgLeftEdgeContainer.localPosition = new Vector3(worldCamBounds.min.x, 0f, 0f);
		_instantiatedWorldPrefab.bgRightEdgeContainer.localPosition = new Vector3(worldCamBounds.max.x, 0f, 0f);

		// Get the Dragon!
		_dragonContainer = new GameObject("WorldDragonContainer");

		_dragonObj = new GameObject();
		// A negative x scale mirrors the dragon horizontally.
		_dragonObj.transform.localScale = new Vector3(-1f, 1f, 1f);
		_dragon = _dragonObj.AddComponent<RoostCharacter>();
		_dragon.Initialize(_currentWorld.loadedWorldBundle, _dragonContainer.transform);

		// Both dragon kinds sit at the view's bottom-right corner plus their own offset. The
		// powerup dragon registers only its body, while the roost dragon registers both body and
		// face; OnDestroy removes the same set.
		if (_dragon.isPowerupDragon) {
			_dragonObj.transform.localPosition = new Vector3(
				worldCamBounds.max.x + _powerupDragonOffset.x,
				worldCamBounds.min.y + _powerupDragonOffset.y,
				0f
			);

			LayerManager.instance.AddObject(_dragon.body, _dragonLayer.id, true);
		}
		else {
			_dragonObj.transform.localPosition = new Vector3(
				worldCamBounds.max.x + _roostDragonOffset.x,
				worldCamBounds.min.y + _roostDragonOffset.y,
				0f
			);

			LayerManager.instance.AddObject(_dragon.body, _dragonLayer.id, false);
			LayerManager.instance.AddObject(_dragon.face, _dragonLayer.id, true);
		}

		// The dragon starts hidden and the button inactive until ShowDragonButtonImmediately or
		// DragonLandingIntoButton runs.
		_dragon.Play("Hidden");

		_homeButton.gameObject.SetActive(false);
		_homeButton.onNavigationBegin += OnScreenChangeBegin;

		// OnDestroy removes these two subscriptions.
		PlayerProgress.instance.onCreditsQueued += ShowCreditsDialog;
		DialogManager.onBackButtonPressed += BackButtonPressed;
	}

	/// <summary>
	/// When leaving for Home, dimming is turned off and the native blocker is pushed for the
	/// dragon's exit animation. The callback pops the blocker and restores dimming before changing
	/// screen, which keeps Push and Pop paired.
	/// </summary>
	void OnScreenChangeBegin(HatchedScene scene) {
		if (scene == HatchedScene.Home) {
			DialogManager.modalDimScreen = false;

			// Play the jump out anim on the dragon while it returns to home
			NativeBlocker.Push();
			DragonFlyingOutOfButton(() => {
				NativeBlocker.Pop();
				DialogManager.modalDimScreen = true;
				Main.instance.GoToHomeScreen(false, false, _currentWorld);
			});
		}
	}

	void OnDestroy() {
		if (_dragonContainer != null) {
			LayerManager.instance.RemoveObject(_dragon.body);
			if (!_dragon.isPowerupDragon)
				LayerManager.instance.RemoveObject(_dragon.face);
			
			LayerManager.instance.ClearLayer(_dragonLayer.id);

			Destroy(_dragonContainer);
		}

		PlayerProgress.instance.onCreditsQueued -= ShowCreditsDialog;
		DialogManager.onBackButtonPressed -= BackButtonPressed;
	}

	void BackButtonPressed() {
		// Back acts as a home-button press only while the button is shown and enabled.
		if (_homeButton.gameObject.activeSelf && _homeButton.enabled)
			_homeButton.HandleOnPressed();
	}


	void ShowCreditsDialog() {
		PlayerProgress.instance.ConsumeCredits(null);
	}

	/// Slowly progress level nodes one-by-one, buildup feedback & currency usage, and update the player position
	public void ProcessNodes(Action onComplete = null) {
		// A first visit plays the intro; later visits show progress instead.
		if (_currentWorld.worldState.hasBeenVisited)
			StartCoroutine(ProcessNodeRoutine(onComplete));
		else
			StartCoroutine(WorldIntroSequence(onComplete));
	}

	IEnumerator ProcessNodeRoutine(Action onComplete = null) {
		yield return new WaitForSeconds(.25f);

		((Inventory.instance.GetCurrency(CurrencyType.EasyCompletion) as MultiSourcedCurrency)).ProcessDeferredFromSource(_currentWorld.worldState.worldReference);
		((Inventory.instance.GetCurrency(CurrencyType.MediumCompletion) as MultiSourcedCurrency)).ProcessDeferredFromSource(_currentWorld.worldState.worldReference);
		((Inventory.instance.GetCurrency(CurrencyType.HardCompletion) as MultiSourcedCurrency)).ProcessDeferredFromSource(_currentWorld.worldState.worldReference);

		// The next level's lock flags are read before node feedback and saving. A move is made
		// only when the level had been locked and is now unlocked; on the last level nextLevel is
		// null and no move happens.
		var nextLevel = PlayerProgress.instance.playerLocation.level.nextLevel;
		LevelState nextLevelState = null;
		var wasPreviouslyLocked = false;
		if (nextLevel != null) {
			nextLevelState = PlayerProgress.instance.playerLocation.level.nextLevel.levelState;
			wasPreviouslyLocked = nextLevelState.wasPreviouslyLocked;
		}

		// Feedback runs on every level node and then on the egg node.
		foreach (var levelNode in _instantiatedWorldPrefab.levelNodes) {
			levelNode.ShowNodeFeedback(null);
		}
		_instantiatedWorldPrefab.eggLevelNode.ShowNodeFeedback(null);

		// Progress is written before any move begins.
		PersistentStore.instance.UpdateTrackedObject<PlayerProgress>(PlayerProgress.instance);
		PersistentStore.instance.WriteAll();

		if (wasPreviouslyLocked && nextLevelState != null && nextLevelState.locked == false) {
			// selectLevel makes MovePlayerTo open that level once the player arrives.
			MoveToLevel(PlayerProgress.instance.playerLocation.level.nextLevel, selectLevel: true);
		}

		if (onComplete != null)
			onComplete();
	}

	#region World Intro

	void WorldIntroSequenceInitialization() {
		// Centres on the egg with the limits off and locks scrolling until the intro ends; nodes
		// are set up for their reveal and decorations shrink to zero scale.
		_scroller.CenterOnObject(_instantiatedWorldPrefab.eggLevelNode.gameObject, true);

		_scroller.locked = true;

		foreach (var node in _instantiatedWorldPrefab.levelNodes) {
			node.IntroSequenceSetup();
		}

		_instantiatedWorldPrefab.eggLevelNode.IntroSequenceSetup();

		foreach (var deco in _instantiatedWorldPrefab.pathDecorations) {
			deco.transform.localScale = Vector3.zero;
		}
	}

	/// <summary>
	/// Sorts by ascending world y, so index 0 is the lowest object.
	/// </summary>
	int CompareYPositions(GameObject a, GameObject b) {
		return a.transform.position.y.CompareTo(b.transform.position.y);
	}

	IEnumerator WorldIntroSequence(Action onComplete = null) {
		// Wait for nodes to pop, etc.

		var eggLanded = false;

		// The egg landing enables the camera's Animator.
		_instantiatedWorldPrefab.eggLevelNode.onEggLanded += (sender, e) => {
			_worldCamera.GetComponent<Animator>().enabled = true;
		};

		yield return new WaitForSeconds(1f);

		// Animate the egg falling
		_instantiatedWorldPrefab.eggLevelNode.IntroSequenceActivate(() => {
			eggLanded = true;
		});

		// The rest of the intro waits for the egg's activation callback.
		yield return new WaitUntil(() => eggLanded == true);

		// Animate all other level nodes & scenery

		var verticallySortedObjects =
			_instantiatedWorldPrefab.levelNodes.Select(node => node.gameObject)
			.Concat(_instantiatedWorldPrefab.pathDecorations.Select(deco => deco.gameObject))
			.ToList();

		verticallySortedObjects.Sort(CompareYPositions);

		// The root position for page 0; the root pans up until it reaches this y.
		var minCameraPos = _scroller.GetPageWorldPos(0);

		var allAnimsActivated = false;
		var speedMult = 1f;

		// Walks from the highest object down. Each object activates once its viewport y rises
		// above 0 as the root pans, and the next one waits delayBetweenObjReveals/speedMult
		// seconds. For example, a delay of 0.3 with speedMult 3 after a tap gives 0.1 s.
		for (var i = verticallySortedObjects.Count - 1; i >= 0; --i) {
			var go = verticallySortedObjects[i];

			var advanceToNextNode = false;
			var nodeIsAnimating = false;

			while (true) {
				var nodePos = go.transform.position;
				var viewPos = Camera.main.WorldToViewportPoint(nodePos);

				if (!nodeIsAnimating && viewPos.y > 0f) {
					nodeIsAnimating = true;

					// Level nodes play their own intro; decorations scale back to their initial
					// scale over 0.2333 s divided by speedMult.
					var levelNode = go.GetComponent<LevelNode>();
					if (levelNode != null)
						levelNode.IntroSequenceActivate(null);
					else
						StartCoroutine(
							Tweens.ScaleOverTime(
								go.transform, 
								go.GetComponent<WorldPathDeco>().initialScale,
								0.2333f / speedMult
							)
						);

					StartCoroutine(WaitForNextNode(_introSettings.delayBetweenObjReveals / speedMult, () => {
						advanceToNextNode = true;
					}));
				}

				// Pans up at cameraPanSpeed×speedMult units per second until page 0's y is
				// reached, then snaps to it. A tap during the pan sets speedMult to speedMultOnTap
				// for the rest of the intro.
				if (_worldRoot.position.y < minCameraPos.y) {
					_worldRoot.position += new Vector3(0f, _introSettings.cameraPanSpeed * speedMult * Time.deltaTime, 0f);

					// They gotta speed it up!
					if (Input.GetMouseButtonDown(0))
						speedMult = _introSettings.speedMultOnTap;
				}
				else {
					_worldRoot.position = new Vector3(0f, minCameraPos.y, 0f);
				}

				yield return null;

				if (advanceToNextNode)
					break;
			}

			if (i == 0)
				allAnimsActivated = true;
		}

		// Finishes the pan if the reveals ended before the root arrived.
		while (_worldRoot.position.y < minCameraPos.y) {
			_worldRoot.position += new Vector3(0f, _introSettings.cameraPanSpeed * speedMult * Time.deltaTime, 0f);
			yield return null;
		}

		yield return new WaitUntil(() => allAnimsActivated);

		_scroller.locked = false;
		// The world is marked visited and saved only after every reveal has been activated.
		_currentWorld.worldState.Visit();

		PersistentStore.instance.UpdateTrackedObject<PlayerProgress>(PlayerProgress.instance);
		PersistentStore.instance.WriteAll();

		if (onComplete != null)
			onComplete();
	}

	IEnumerator WaitForNextNode(float waitTime, Action onComplete) {
		yield return new WaitForSeconds(waitTime);
		onComplete();
	}

	#endregion

	public void MoveToLevel(Level level, bool selectLevel = false) {
		if (level == null) return;

		// Throws if the level has no node in the lookup.
		var levelNode = _levelNodeLookup[level];

		RunPlayerCoroutine(MovePlayerTo(levelNode, selectLevel));
	}

	/// <summary>
	/// The handler closes over levelNode, so the player walks to that node. It ignores locked
	/// levels and touches that dragged 0.05 viewport heights (5% of the screen) or more.
	/// </summary>
	Action<Level> BuildHandleOnTapLevel(LevelNodeBase levelNode) {
		return level => {
			if (!level.levelState.locked && Mathf.Abs(_scroller.dragMagnitude) < 0.05f) {
				// Cancelling stops the tap from also scrolling or flinging the world.
				_scroller.CancelDrag();

				// An open LevelInfoDialog blocks a second one.
				if (DialogManager.HasModalDialog<LevelInfoDialog>()) return;

				var dlg = DialogManager.ShowDialog<LevelInfoDialog>();

				// The saved location changes on tap; Initialize reads it to choose the world next
				// time.
				PlayerProgress.instance.playerLocation = level.levelReference;

				dlg.Initialize(level);

				dlg.onPlay += () => {
					// With lives left, play closes the dialog and then loads the game. With none,
					// the lives store opens and is destroyed once lives are bought, while the
					// level dialog stays open.
					if (Inventory.instance.GetCurrency(CurrencyType.Lives).total > 0) {
						AudioManager.instance.PlaySound("ui_play_tap");
						dlg.Close(() => {
							Main.instance.GoToGameScreen(level.levelState);
                        });
					}
					else {
						var livesStoreDialog = DialogManager.ShowDialog<LivesStoreDisplay>();
						livesStoreDialog.onBoughtLives += () => {
                            Destroy(livesStoreDialog.gameObject);
                        };
					}
				};

				RunPlayerCoroutine(MovePlayerTo(levelNode));
			}
		};
	}

	void RunPlayerCoroutine(IEnumerator coroutine) {
		// Stopping the previous move keeps two coroutines from writing the player's distance at
		// once.
		if (_playerCoroutine != null)
			StopCoroutine(_playerCoroutine);

		_playerCoroutine = StartCoroutine(coroutine);
	}

	/// selectLevel is intended for unlocking a node and immediately letting you play it.
	IEnumerator MovePlayerTo(LevelNodeBase node, bool selectLevel = false) {
		yield return new WaitUntil(() => node.isAnimating == false);
		
		var target = node.GetComponentInParent<WorldPathChild>();

		float t = 0f;

		var originalPlayerDistance = _player.distance;
		// Travel time is the path gap divided by speed: going from 10 to 16 at speed 5 takes 1.2
		// s, so t grows by deltaTime/1.2 each frame. A zero gap makes t infinite after one step,
		// and Lerp clamps it to the target.
		var travelTime = Math.Abs(target.distance - _player.distance) / _worldMoveSpeed;

		// Only play travel sound if we move a significant distance
		if (travelTime > .1f)
			AudioManager.instance.PlaySound("world_playerposition_update");

		while (t < 1f) {
			t += Time.deltaTime / travelTime;

			_player.distance = Mathf.Lerp(originalPlayerDistance, target.distance, t);
			yield return new WaitForEndOfFrame();
		}

		// The node is clicked only when neither a load screen nor a modal dialog is showing.
		if (selectLevel && !Main.instance.isLoadScreenVisible && !DialogManager.isShowingModalDialog)
            node.OnPointerClick(null);
	}

	#region Home Dragon

	public void ShowDragonButtonImmediately() {
		_homeButton.gameObject.SetActive(true);
		_dragon.Play("InButton");
	}

	public void DragonLandingIntoButton() {
		// The animations chain through callbacks: land, enter the button, then show the button.
		_dragon.Play("Roost_Land", onComplete: () => {
			_dragon.Play("EnterButton", onComplete: () => {
				_homeButton.gameObject.SetActive(true);
			});
		});
	}

	void DragonFlyingOutOfButton(Action onComplete) {
		// Reverses the landing; onComplete may be null.
		_dragon.Play("ExitButton", onComplete: () => {
			_dragon.Play("Takeoff", onComplete: () => {
				if (onComplete != null)
					onComplete();
			});
		});
	}

	#endregion
}
