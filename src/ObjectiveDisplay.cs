/*
 * Shows one level objective, or a queue of them, as an icon with a remaining count and a
 * checkmark. The front of _objectives is the current objective, and a count of zero pops it so the
 * next one shows. _prevAmount of -1 means the next count is the first for the current objective
 * and is set without animation. Later changes animate, and reaching zero or a forced effect first
 * flies a pooled trail to the icon and applies the update when it lands.
 */
#pragma warning disable 0649
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ObjectiveDisplay : MonoBehaviour, IPointerDownHandler
{
	public EventHandler<ObjectiveDisplay, EventArgs> onPress;

	[SerializeField, Header("References")]
	private GameObject _bg;
	[SerializeField]
	private Image _icon;
	[SerializeField]
	private TextMeshProUGUI _amountText;
	[SerializeField]
	private Image _checkMark;
	[SerializeField]
	private List<ParticleSystemEffect> _particleSystems;
	[SerializeField]
	private Animator _anim;

	private MechanicType _type;
	private Coroutine _animationCoroutine;
	private Vector3 _iconScale = Vector3.one;
	private int _prevAmount = -1;
	private List<LevelObjective> _objectives = new List<LevelObjective>();

	public MechanicType type { get { return _type; } }

	private void Start()
	{
		// Need to clone the material because UI is batching everything together elsewhere
		Material newMat = Instantiate(_icon.material);
		// AnimationCoroutine writes _AdditiveColor on this material, so the white flash stays on
		// this icon.
		_icon.material = newMat;
	}

	/// <summary>
	/// Method used for Objectives
	/// </summary>
	public void Initialize(LevelObjective objective)
	{
		// Appends to the queue; the type always stays that of the first objective added.
		_objectives.Add(objective);
		_type = _objectives[0].spaceType;

		UpdateObjective();
	}

	/// <summary>
	/// Method used for resources
	/// </summary>
	public void Initialize(IEnumerable<LevelObjective> objectives)
	{
		// Replaces the queue; an empty sequence makes the index below throw.
		_objectives = objectives.ToList<LevelObjective>();
		_type = _objectives[0].spaceType;

		UpdateObjective();
	}

	private void UpdateObjective()
	{
		if (_objectives.Count == 0)
			return;

		LevelObjective objective = _objectives[0];

		UISettings.instance.SetSpriteForObjective(_icon, objective);
		// The background shows only for MakeItem objectives.
		_bg.SetActive(objective.spaceType == MechanicType.MakeItem);

		if (_checkMark != null)
			_checkMark.enabled = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (onPress != null)
			onPress(this, null);
	}

	public void UpdateCount(int amount, Vector3 source, bool forceEffect = false, Action onFullyComplete = null)
	{
		// A repeated amount is ignored, so the same count twice plays no effect.
		if (amount == _prevAmount)
			return;

		if (_prevAmount != -1)
		{
			// Set first: a PopObjective, at once or when the trail lands, then resets it to -1.
			_prevAmount = amount;

			if (amount == 0 || forceEffect)
			{
				if (gameObject.activeInHierarchy)
				{
					GameObject goalTrail = GameObjectPooler.instance.GetObject("POOL_ObjectiveCompleteTrails");
					// Text, checkmark and completion wait until the trail lands, so the count
					// visibly drops on arrival.
					goalTrail.GetComponent<DynamicEffectCurve>().Play(source, _icon.transform.position, () =>
					{
						UpdateAmountText(amount);
						UpdateCheckmark(amount);
						ShowAnimation();
						ParticleSystemExtensions.Fire(_particleSystems);
						CheckForCompletion(amount, onFullyComplete);
					});
				}
				else
				{
					// While inactive no trail or coroutine can run, so only the text and
					// completion are applied.
					UpdateAmountText(amount);
					CheckForCompletion(amount, onFullyComplete);
				}
			}
			else 
			{
				UpdateAmountText(amount);
				UpdateCheckmark(amount);
				ShowAnimation();
			}
		}
		else // Don't show animation on init
		{
			_prevAmount = amount;
			UpdateAmountText(amount);
			UpdateCheckmark(amount);
			CheckForCompletion(amount, onFullyComplete);
		}
	}	

	private void UpdateAmountText(int amount)
	{
		// Zero or less shows an empty label, e.g. 3 shows "3" and 0 shows nothing.
		_amountText.text = amount > 0 ? amount.ToString() : string.Empty;
	}

	private void UpdateCheckmark(int amount)
	{
		if (gameObject.activeInHierarchy)
			StartCoroutine(UpdateCheckmarkRoutine(amount));
	}

	private IEnumerator UpdateCheckmarkRoutine(int amount)
	{
		// The checkmark appears only once the count reaches zero or below.
		if (amount > 0)
			yield break;

		_checkMark.enabled = true;
		_anim.enabled = true;
		// CheckForCompletion usually pops the objective while this bounce plays, so the check
		// below sees the next objective.
		yield return StartCoroutine(_anim.PlayToCompletion("Bounce"));

		// If we popped some objectives just hide it otherwize animate it going away
		if (_objectives.Count > 0 && !_objectives[0].isComplete)
			_anim.Play("CheckmarkHidden");
	}

	private void CheckForCompletion(int amount, Action onFullyComplete = null)
	{
		if (amount == 0)
		{
			// onFullyComplete fires on every zero count, that is once per popped objective.
			PopObjective();

			if (onFullyComplete != null)
				onFullyComplete();
		}
	}

	private void PopObjective()
	{
		if (_objectives.Count == 0)
			return;

		_objectives.RemoveAt(0);
		// Resetting to -1 makes the next objective's first count a silent initial set.
		_prevAmount = -1;

		UpdateObjective();

		if (_objectives.Count > 0 && gameObject.activeInHierarchy)
		{
			_anim.enabled = true;
			_anim.Play("CheckmarkHidden");
		}
	}

	private void ShowAnimation()
	{
		if (!gameObject.activeInHierarchy)
			return;

		// Stopping a running pulse first keeps overlapping updates from fighting over the scales.
		if (_animationCoroutine != null)
			StopCoroutine(_animationCoroutine);

		_animationCoroutine = StartCoroutine(AnimationCoroutine());
		AudioManager.instance.PlaySound("lvl_objective_update");
	}

	private IEnumerator AnimationCoroutine()
	{
		float t = 0f;
		// t runs from 0 to 1 over animationDuration seconds, e.g. 0.5 seconds at 60 frames per
		// second is about 30 steps; LerpUnclamped lets curve values above 1 overshoot the resting
		// scale.
		while (t < 1f)
		{
			_checkMark.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, _iconScale, GameplayConfig.instance.objectiveDisplaySettings.scaleCurve.Evaluate(t));
			_icon.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, _iconScale, GameplayConfig.instance.objectiveDisplaySettings.scaleCurve.Evaluate(t));
			_icon.material.SetColor("_AdditiveColor", Color.LerpUnclamped(Color.clear, Color.white, GameplayConfig.instance.objectiveDisplaySettings.objectiveWhiteOutCurve.Evaluate(t)));
			yield return new WaitForEndOfFrame();
			t += Time.deltaTime / GameplayConfig.instance.objectiveDisplaySettings.animationDuration;
		}

		// Clearing the flash and restoring the scale undoes a last curve value that did not land
		// exactly on rest.
		_icon.material.SetColor("_AdditiveColor", Color.clear);
		_icon.transform.localScale = _iconScale;
	}
}
