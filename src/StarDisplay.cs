/*
 * Shows one star that can animate in and animate filling. Its coroutines run on an owner
 * MonoBehaviour passed to Initialize, which must be called before Appear or an animated Fill.
 */
using System.Collections;
using UnityEngine;

public class StarDisplay : MonoBehaviour {
	[SerializeField] private Sprite _empty;
	[SerializeField] private Sprite _filled;
	[SerializeField] private Animator _anim;
	[SerializeField] private SpriteRenderer _sprite;

	MonoBehaviour _coroutineOwner;

	bool _isAppearing;

	public void Initialize(MonoBehaviour coroutineOwner) {
		_coroutineOwner = coroutineOwner;
	}

	public void Appear(float delay) {
		_coroutineOwner.StartCoroutine(AppearRoutine(delay));
	}

	IEnumerator AppearRoutine(float delay) {
		// This flag lets a Fill requested mid-appear wait its turn.
		_isAppearing = true;
		if (delay != 0f) {
			yield return new WaitForSeconds(delay);
		}
		gameObject.SetActive(true);
		_anim.enabled = true;
		yield return _anim.PlayToCompletion("Appear");
		_anim.enabled = false;

		_isAppearing = false;
	}

	public void Fill(bool animate = true) {
		if (animate) {
			_coroutineOwner.StartCoroutine(FillRoutine());
		}
		else {
			_sprite.sprite = _filled;
		}
	}

	IEnumerator FillRoutine() {
		// Also waits while the object is inactive, so a fill asked for on a hidden star plays once
		// the star is shown.
		yield return new WaitUntil(() => !_isAppearing && gameObject.activeSelf);

		_anim.enabled = true;
		yield return _anim.PlayToCompletion("Fill");
		_anim.enabled = false;
		_sprite.sprite = _filled;
	}
}
