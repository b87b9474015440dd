/*
 * Shows the final score and a random hint after a lost game, and forwards retry and quit presses
 * to any listeners.
 */
using UnityEngine;
using System;
using TMPro;

public class GameLostDialog : MonoBehaviour
{
	public Action onQuitPressed;
	public Action onRetryPressed;

	[SerializeField] private TextMeshProUGUI _scoreText;
	[SerializeField] private TextMeshProUGUI _hintText;

	public void Initialize( int score )
	{
		_scoreText.text = score.ToString();
	}

	public void ShowRandomHint( FailHintSettings.HintData hintData )
	{
		// Literal backslash-n sequences in the hint become line breaks.
		_hintText.text = hintData.GetRandomHint().Replace( "\\n", "\n" );
	}

	public void Retry()
	{
		if( onRetryPressed != null ) onRetryPressed();
	}

	public void Quit()
	{
		// Destroy takes effect at the end of the frame, so the callback still runs.
		Destroy( gameObject );
		if( onQuitPressed != null ) onQuitPressed();
	}
}
