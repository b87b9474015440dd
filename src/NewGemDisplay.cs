/*
 * Plays a reveal sequence for newly earned gems. The panel opens, then each gem in turn is shown
 * and flown by a trail effect into its slot on the GemLegend, whose highlights are then refreshed.
 * Show activates the object and runs ShowCoroutine, wrapping the caller's callback so the object
 * is deactivated before that callback runs. The legend is locked and opened for the sequence, and
 * only the states this routine changed are put back at the end.
 */
#pragma warning disable 0649
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using SoltaVex.Core;

public class NewGemDisplay : MonoBehaviour
{
	[SerializeField]
	private Image _gemDisplay;
	[SerializeField]
	private Animator _animator;

	public void Show(IEnumerable<int> newGemValues, GemLegend gemLegend, Action onComplete = null)
	{
		gameObject.SetActive(true);
		StartCoroutine(ShowCoroutine(newGemValues, gemLegend, () =>
		{
			gameObject.SetActive(false);
			if (onComplete != null)
				onComplete();
		}));
	}

	private IEnumerator ShowCoroutine(IEnumerable<int> newGemValues, GemLegend gemLegend, Action onComplete = null)
	{
		yield return StartCoroutine(_animator.PlayToCompletion("Open"));

		bool complete = false;
		bool collected = false;
		// Remember the prior lock and open state so the end of the routine undoes only what this
		// routine changed.
		bool previouslyLocked = gemLegend.isLocked;
		bool alreadyOpen = gemLegend.isOpen;

		if (!previouslyLocked)
			gemLegend.Lock(true);

		if (!alreadyOpen)
		{
			gemLegend.Open(true, () =>
			{
				complete = true;
			});
			yield return new WaitUntil(() => complete);
		}

		Sprite sprite;
		foreach (int gemValue in newGemValues)
		{
			sprite = Main.instance.GetItemSpriteSet(gemValue).normal;
			_gemDisplay.sprite = sprite;

			yield return StartCoroutine(_animator.PlayToCompletion("ShowGem"));

			RectTransform fromT = _gemDisplay.GetComponent<RectTransform>();
			// Gem values are 1-based: value 1 maps to gems[0], so each value must lie between 1
			// and the legend's gem count.
			RectTransform toT = gemLegend.gems[(gemValue - 1)].GetComponent<RectTransform>();
			Rect fromTRect = fromT.GetScreenRect(Camera.main);
			Rect toTRect = toT.GetScreenRect(Camera.main);
			Texture2D spriteTexture = toT.GetComponent<Image>().sprite.texture;
			// The target width is rebuilt from the slot sprite's aspect ratio and the rect height,
			// e.g. a 200x100 texture in a 40-pixel-high rect gives a width of 80.
			toTRect.width = (float)spriteTexture.width / spriteTexture.height * toTRect.height;

			GameObject effect = Instantiate<GameObject>(GameplayConfig.instance.newGemTrailPrefab, transform);
			SpriteRenderer spriteRenderer = effect.GetComponentInChildren<SpriteRenderer>(true);
			spriteRenderer.sprite = sprite;
			Bounds spriteBounds = spriteRenderer.bounds;
			Vector3 spriteMin = Camera.main.WorldToScreenPoint(spriteBounds.min);
			Vector3 spriteMax = Camera.main.WorldToScreenPoint(spriteBounds.max);

			float spriteWidth = spriteMax.x - spriteMin.x;
			float spriteHeight = spriteMax.y - spriteMin.y;
			// Each scale is a rect's size over the trail sprite's on-screen size, e.g. a 100-pixel
			// rect and a 50-pixel sprite give 2, so the trail starts at the shown gem's size and
			// ends at the slot's size.
			Vector3 fromScale = new Vector3(fromTRect.width / spriteWidth, fromTRect.height / spriteHeight, 1f);
			Vector3 toScale = new Vector3(toTRect.width / spriteWidth, toTRect.height / spriteHeight, 1f);

			yield return new WaitForSeconds(0.25f);

			complete = false;
			effect.GetComponent<DynamicEffectCurve>().Play(fromT.position, toT.position, fromScale, toScale, () =>
			{
				complete = true;
			}, () =>
			{
				// collected is shared by all trails and never reset, so once any trail fires this
				// callback it stays true.
				collected = true;
			});
			yield return new WaitUntil(() => complete);

			gemLegend.UpdateGemHighlights(gemValue);
		}

		yield return new WaitForSeconds(0.5f);

		yield return StartCoroutine(_animator.PlayToCompletion("Close"));
		// Waits for a trail's collected callback, which may come after the complete callback the
		// loop waited on.
		yield return new WaitUntil(() => collected);

		if (onComplete != null)
			onComplete();

		if (!previouslyLocked)
			gemLegend.Lock(false);

		if (!alreadyOpen)
			gemLegend.Open(false);
	}
}
