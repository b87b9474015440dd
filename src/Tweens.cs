using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public static class Tweens {

	/// <summary>
	/// Lerps the text colour from its current value to targetColor over duration seconds. The final
	/// frame is never interpolated; the colour is snapped to targetColor once progress reaches
	/// duration.
	/// </summary>
	public static IEnumerator ColorOverTime(TextMeshProUGUI text, Color targetColor, float duration) {
		Color startingColor = text.color;
		float progress = 0f;

		while(true){
			progress += Time.deltaTime;
			// Breaking before the lerp keeps progress / duration below 1. With a duration of zero
			// or less, the loop exits on the first frame and only the snap runs.
			if(progress >= duration) {
				break;
			}
			text.color = Color.Lerp(startingColor, targetColor, progress / duration);
			yield return null;
		}

		// Snapping here lands exactly on the target, whatever frame time was left over when the
		// loop stopped.
		text.color = targetColor;
	}
	/// <summary>
	/// Same as the TextMeshProUGUI overload, applied to an Image's colour.
	/// </summary>
	public static IEnumerator ColorOverTime(Image img, Color targetColor, float duration) {
		Color startingColor = img.color;
		float progress = 0f;

		while(true){
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			img.color = Color.Lerp(startingColor, targetColor, progress / duration);
			yield return null;
		}

		img.color = targetColor;
	}
	/// <summary>
	/// Changes the target sprite's color to targetColor within <paramref name="duration"/> seconds.
	/// </summary>
	public static IEnumerator ColorOverTime(SpriteRenderer sprite, Color targetColor, float duration) {
		Color startingColor = sprite.color;
		float progress = 0f;

		while(true){
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			sprite.color = Color.Lerp(startingColor, targetColor, progress / duration);
			yield return null;
		}

		sprite.color = targetColor;
	}
	/// <summary>
	/// Changes the alpha value of a sprite renderer from its current value to targetAlpha within duration.
	/// </summary>
	public static IEnumerator FadeOverTime(SpriteRenderer spriter, float targetAlpha, float duration) {
		Color startingColor = spriter.color;
		Color targetColor = startingColor;
		// Only alpha differs between start and target, so the Lerp leaves RGB as it was when the
		// fade started.
		targetColor.a = targetAlpha;

		float progress = 0f;

		while(true){
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			spriter.color = Color.Lerp(startingColor, targetColor, progress / duration);
			yield return null;
		}

		spriter.color = targetColor;
	}
	/// <summary>
	/// Changes the alpha value of an Image component from its current value to targetAlpha within duration.
	/// </summary>
	public static IEnumerator FadeOverTime(Image img, float targetAlpha, float duration) {
		Color startingColor = img.color;
		Color targetColor = startingColor;
		targetColor.a = targetAlpha;

		float progress = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			img.color = Color.Lerp(startingColor, targetColor, progress / duration);
			yield return null;
		}

		img.color = targetColor;
	}
	/// <summary>
	/// Overtime changes value of the .alpha value of a CanvasGroup component. Only lerps the alpha value but
	/// doesn't change the interactability of the component.
	/// </summary>
	/// <param name="canvasGroup">The component to use.</param>
	/// <param name="targetAlpha">Target alpha value from 0.0f to 1.0f.</param>
	/// <param name="duration">How long this function should run.</param>
	public static IEnumerator FadeOverTime(CanvasGroup canvasGroup, float targetAlpha, float duration) {
		float startingAlpha = canvasGroup.alpha;
		float progress = 0f;

		while(true){
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			// Manual lerp of a float. For example, start 0.2, target 1, halfway through gives 0.2
			// + 0.8 * 0.5 = 0.6.
			canvasGroup.alpha = startingAlpha + ((targetAlpha - startingAlpha) * (progress / duration));
			yield return null;
		}

		canvasGroup.alpha = targetAlpha;
	}
	/// <summary>
	/// Changes the sprite's alpha value over the given duration based on the given AnimationCurve.
	/// </summary>
	public static IEnumerator FadeOverTime(SpriteRenderer spriter, float targetAlpha, float duration, AnimationCurve easing) {
		Color startingColor = spriter.color;
		Color targetColor = startingColor;
		targetColor.a = targetAlpha;

		float progress = 0f;
		float easedProgress = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}

			easedProgress = easing.Evaluate(progress / duration);
			// LerpUnclamped lets a curve that goes above 1 or below 0 overshoot the target. The
			// snap after the loop still ends on targetAlpha.
			spriter.color = Color.LerpUnclamped(startingColor, targetColor, easedProgress);
			yield return null;
		}

		spriter.color = targetColor;
	}
	/// <summary>
	/// Fades the Sprite Renderer from current alpha value towards target alpha value
	/// by speed value each frame. Useful for in-game alpha values.
	/// </summary>
	public static IEnumerator FadeTo(SpriteRenderer spriter, float targetAlpha, float speed) {
		// Speed is in alpha units per second, so there is no fixed duration. With a speed of zero
		// or less this only ends if alpha already equals the target.
		while(true) {
			float diff = targetAlpha - spriter.color.a;
			float speedThisFrame = speed * Time.deltaTime;
			// Stops once this frame's step would reach or pass the target, so alpha never
			// overshoots before the final snap.
			if(speedThisFrame >= Mathf.Abs(diff)) {
				break;
			}

			else {
				if(diff < 0) {
					speedThisFrame = -speedThisFrame; 
				}

				// Reads the colour back each frame, so RGB changes made elsewhere during the fade
				// are kept.
				spriter.color = new Color(
					spriter.color.r,
					spriter.color.g,
					spriter.color.b,
					spriter.color.a + speedThisFrame);
			}
			yield return null;
		}

		spriter.color = new Color(
			spriter.color.r,
			spriter.color.g,
			spriter.color.b,
			targetAlpha
			);
	}
	
	/// <summary>
	/// Alpha is taken directly from the curve over the 0..1 time range, not from the sprite's
	/// current alpha. The end value is curve.Evaluate(1), not a fixed target.
	/// </summary>
	internal static IEnumerator FadeUsingCurve(SpriteRenderer spriter, float duration, AnimationCurve curve) {
		float progress = 0f; 
		float currentAlpha = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			currentAlpha = curve.Evaluate(progress / duration);
			spriter.color = new Color(spriter.color.r, spriter.color.g, spriter.color.b, currentAlpha);
			yield return null;
		}
		currentAlpha = curve.Evaluate(1f);
		spriter.color = new Color(spriter.color.r, spriter.color.g, spriter.color.b, currentAlpha);
	}
	/// <summary>
	/// Offsets position of transform by the given offset value scaled by the curve over the duration,
	/// then resets it back to the start position. Used mainly for vertical focus effects on in-game elements. 
	/// </summary>
	public static IEnumerator OffsetOverTime(Transform transform, Vector3 maxOffset, float duration, AnimationCurve magnitudeOverTime) {
		Vector3 startingPos = transform.localPosition;

		float progress = 0f;
		float offsetMagnitude = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}

			offsetMagnitude = magnitudeOverTime.Evaluate(progress / duration);
			transform.localPosition = startingPos + maxOffset * offsetMagnitude;
			yield return null;
		}

		// Restores the starting position rather than leaving the final offset in place.
		transform.localPosition = startingPos;
	}
	/// <summary>
	/// Iterates through a sequence of sprites and plays them within the given duration.
	/// </summary>
	public static IEnumerator PlaySpriteSequence(SpriteRenderer renderer, Sprite[] sequence, float duration) {
		// An empty sequence gives steps 0 and a per-step duration of duration / 0, but the loop
		// body never runs.
		int steps = sequence.Length;
		float durationPerStep = duration / steps;

		// One WaitForSeconds instance is reused for every frame of the sequence, rather than
		// creating one per step.
		WaitForSeconds delayPerStep = new WaitForSeconds(durationPerStep);

		for(int step = 0; step < steps; step++) {
			renderer.sprite = sequence[step];
			yield return delayPerStep;
		}
	}
	/// <summary>
	/// Changes the scale value of the given transform from current scale to the target scale
	/// over the given duration.
	/// </summary>
	public static IEnumerator ScaleOverTime(Transform transform, Vector3 targetScale, float duration) {
		Vector3 startingScale = transform.localScale;
		float progress = 0f;
		
		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}

			transform.localScale = Vector3.Lerp(startingScale, targetScale, progress / duration);
			yield return null;
		}
		transform.localScale = targetScale;
	}
	/// <summary>
	/// Eased version of the scale tween; the curve value may overshoot because LerpUnclamped is
	/// used.
	/// </summary>
	public static IEnumerator ScaleOverTime(Transform transform, Vector3 targetScale, float duration, AnimationCurve easing) {
		Vector3 startingScale = transform.localScale;
		float progress = 0f;
		float easedProgress = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}

			easedProgress = easing.Evaluate(progress / duration);
			transform.localScale = Vector3.LerpUnclamped(startingScale, targetScale, easedProgress);
			yield return null;
		}

		transform.localScale = targetScale;
	}
	/// <summary>
	/// Changes the scale of the target transform by scale amount over duration. Scale amount values 
	/// are driven by the scaleCurve value so it can be more dynamic then just having a standard concrete value.
	/// </summary>
	public static IEnumerator ScaleUsingCurve(Transform transform, float duration, AnimationCurve scaleCurve, float scaleMultiplier = 1f)	{
		float progress = 0f;
		float currentScale = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			// The scale is always uniform and absolute. For example, a curve value of 0.5 with
			// multiplier 2 gives a scale of (1, 1, 1), whatever the starting scale was.
			currentScale = scaleCurve.Evaluate(progress / duration) * scaleMultiplier;
			transform.localScale = new Vector3(currentScale, currentScale, currentScale);
			yield return null;
		}

		currentScale = scaleCurve.Evaluate(1f) * scaleMultiplier;
		transform.localScale = new Vector3(currentScale, currentScale, currentScale);
	}
	/// <summary>
	/// Moves at a constant speed in local units per second toward destination. The check uses
	/// squared lengths to avoid a square root.
	/// </summary>
	public static IEnumerator TranslateAtFixedSpeed(Transform transform, Vector3 destination, float speed) {
		while(true) {
			Vector3 diff = destination - transform.localPosition;
			float speedThisFrame = speed * Time.deltaTime;
			if(diff.sqrMagnitude <= (speedThisFrame * speedThisFrame)) {
				break;
			}
			else {
				transform.localPosition += diff.normalized * speedThisFrame;
				yield return null;
			}
		}

		transform.localPosition = destination;
	}
	/// <summary>
	/// Changes the transform's localPosition from the current position to the target position
	/// over the given time duration using the Vector3.Lerp command. Does not revert once completed.
	/// </summary>
	public static IEnumerator TranslateOverTime(Transform transform, Vector3 destination, float duration) {
		Vector3 startingPos = transform.localPosition;
		float progress = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}
			transform.localPosition = Vector3.Lerp(startingPos, destination, progress / duration);
			yield return null;
		}

		transform.localPosition = destination;
	}
	/// <summary>
	/// Eased version of the translate tween; the final snap puts the transform on destination even
	/// if the curve does not end at 1.
	/// </summary>
	public static IEnumerator TranslateOverTime(Transform transform, Vector3 destination, float duration, AnimationCurve easing) {
		Vector3 startingPos = transform.localPosition;
		float progress = 0f;
		float easedProgress = 0f;

		while(true) {
			progress += Time.deltaTime;
			if(progress >= duration) {
				break;
			}

			easedProgress = easing.Evaluate(progress / duration);
			transform.localPosition = Vector3.LerpUnclamped(startingPos, destination, easedProgress);

			yield return null;
		}

		transform.localPosition = destination;
	}
	/// <summary>
	/// Changes transform's localPosition over time in acccordance with a gravity
	/// force multiplied over time to destination.
	/// </summary>
	public static IEnumerator TranslateWithGravity(Transform transform, Vector3 destination, float gravityStrength) {
		float gravity = 0f;

		while(true) {
			// gravity is a per-frame displacement that grows each frame, and it is not scaled by
			// deltaTime when applied. The fall therefore depends on frame rate, and only the y
			// axis moves.
			gravity -= gravityStrength * Time.deltaTime;
			transform.Translate(0f, gravity, 0f);
			// Only the y coordinate is tested. x and z jump to the destination in the final snap.
			if(transform.localPosition.y <= destination.y) {
				break;
			}

			yield return null;
		}

		transform.localPosition = destination;
	}
	/// <summary>
	/// Changes transform's local position starting with initialVelocity and an acceleration
	/// calculated so the destination is reached within the duration. Stops once the destination
	/// height is reached and snaps to the destination.
	/// </summary>
	public static IEnumerator TranslateWithGravityOverTime(Transform transform, Vector3 destination, float duration, float initialVelocity)	{
		float distance = transform.localPosition.y - destination.y;
		// Chosen from d = v*t + a*t^2/2 so that the drop distance is covered in duration. For
		// example, distance 10, v 0, t 2 gives a = 2 * 10 / 4 = 5.
		float acceleration = (2f * (distance - ((initialVelocity * duration)))) / Mathf.Pow(duration, 2);
		// Velocity is stored as a negative number, so positive values mean moving down.
		float	gravity = -initialVelocity;

		while(true){
			gravity -= acceleration * Time.deltaTime;
			transform.Translate(0f, gravity * Time.deltaTime, 0f);
			if(transform.localPosition.y <= destination.y){
				break;
			}

			yield return null;
		}

		transform.localPosition = destination;
	}
}
