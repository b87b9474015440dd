/*
 * Splash screen that shows either the loading text or the input panel, never both. The play and
 * Facebook buttons each report their account choice through onPlay, and nothing happens if no
 * listener is set.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _loadText;
	[SerializeField] private GameObject _inputPanel;
	[SerializeField] private Button _facebookButton;
	
	public Action<SplashScreenSelectedAccount> onPlay;
	
	public void Initialize()
	{
		gameObject.SetActive(true);
	}
	
	public void ShowLoadingText()
	{
		_loadText.gameObject.SetActive(true);
		_inputPanel.SetActive(false);
	}
	
	public void ShowInputPanel()
	{
		_loadText.gameObject.SetActive(false);
		_inputPanel.SetActive(true);
		// The Facebook button is hidden every time the input panel is shown.
		_facebookButton.gameObject.SetActive(false);
	}
	
	public void OnPlayPressed()
	{
		if (this.onPlay != null){this.onPlay(SplashScreenSelectedAccount.Default);}
	}
	
	public void OnFacebookPressed()
	{
		if (this.onPlay != null){this.onPlay(SplashScreenSelectedAccount.Facebook);}
	}
}
