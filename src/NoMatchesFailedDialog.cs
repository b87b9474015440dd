/*
 * Closes a failed-level dialog: continue plays the close animation, destroys the dialog and then
 * raises onContinuePressed.
 */
#pragma warning disable 0649
using UnityEngine;
using System.Collections;
using System;

public class NoMatchesFailedDialog : MonoBehaviour
{
	public Action onContinuePressed;
	[SerializeField]
	private Animator _anim;

	public void ContinuePressed()
	{
		StartCoroutine(CloseRoutine());
	}

	private IEnumerator CloseRoutine()
	{
		yield return StartCoroutine(_anim.PlayToCompletion("Close"));

		// Destroy is deferred to the end of the frame, so the callback below still runs.
		GameObject.Destroy(gameObject);

		if (onContinuePressed != null)
			onContinuePressed();
	}
}
