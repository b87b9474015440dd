/*
 * Drives the settings dialog: audio toggles, account and connection status, links, save and
 * content resets, copying the user ID, and debug currency buttons. Start sets initial visibility
 * and toggle states, and Update re-polls status every frame through UpdateState. Confirmations go
 * through SimpleDialog options whose callbacks do the work, and most actions that leave the screen
 * destroy this dialog first. A hidden button counts rapid taps to open the reset-save prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using SoltaVex.Core;

public class SettingsDialog : MonoBehaviour, IBackButtonReceiver {
	[SerializeField] GameObject _debugPanelRoot;
	[SerializeField] GameObject _facebookManagementRoot;
	[SerializeField] GameObject _restorePurchasesRoot;
	[SerializeField] Button _logOutButton;
	[SerializeField] SwitchButton _soundButton;
    [SerializeField] SwitchButton _musicButton;	
	[SerializeField] TextMeshProUGUI _connectionStatusText;
	[SerializeField] TextMeshProUGUI _versionInformationText;
	[SerializeField] TextMeshProUGUI _userIDText;		

    /// <summary>
    /// Tap-series state for OnHiddenResetButtonPressed: the Unix time of the series' first tap, the
    /// taps counted so far, and the count that opens the prompt.
    /// </summary>
    private double _lastTapTime;
	private int _tapCount;
    private int _tapThreshold = 5;

    void Start() {
		_debugPanelRoot.SetActive(false);
		_restorePurchasesRoot.SetActive(false);

		// A switch shows on only when the volume is exactly 1; the toggle handlers below write
		// only 1 or 0.
		_soundButton.isOn = AudioManager.instance.soundVolume == 1;
		_musicButton.isOn = AudioManager.instance.musicVolume == 1;

		UpdateState();
    }

	/// <summary>
	/// Polled every frame so the logout button, connection text and ID follow changes while the
	/// dialog is open.
	/// </summary>
	void Update() {	  
		UpdateState();
	}

	private void UpdateState() {		
		_logOutButton.interactable = FacebookService.instance.isLoggedIn;
		_connectionStatusText.text = Main.instance.backendManager.isAlive ? SystemLocalizationSettings.main.online : SystemLocalizationSettings.main.offline;
		_versionInformationText.text = BuildInfo.GetGameVersionString();
		_userIDText.text = PlayerProgress.instance.uid;
	}

	public void HandleRestorePurchasesPressed() {
		
	}
   
    public void HandleClosePressed() {
        Destroy(gameObject);
    }

    public void HandleCopyUserIDPressed() {
		SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
		dialog.SetMessage(SystemLocalizationSettings.main.copyUserIDPrompt);
		dialog.AddOption(SystemLocalizationSettings.main.copyButton, delegate {
			// Uses the Android Java bridge to get the current activity, then its clipboard
			// service, and sets a plain-text clip holding the player ID. This needs an Android
			// player.
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject clipboard = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");

			AndroidJavaClass clipData = new AndroidJavaClass("android.content.ClipData");
			AndroidJavaObject clipDataObj = clipData.CallStatic<AndroidJavaObject>("newPlainText", new object[]{"label", SoltaVex.Core.PlayerID.GetPlayerID()});
			clipboard.Call("setPrimaryClip", clipDataObj);
		});
		dialog.AddOption(SystemLocalizationSettings.main.cancelButton, null);
	}

    public void HandlePremiumAddPressed() {
        var currency = Inventory.instance.GetCurrency(CurrencyType.Premium);
        currency.Adjust(50);
    }

    public void HandlePremiumSubPressed() {
        var currency = Inventory.instance.GetCurrency(CurrencyType.Premium);
        // Takes at most the current total: with 30 held it subtracts 30, with 80 held it subtracts
        // 50.
        currency.Adjust(-Mathf.Min(50, currency.total));
    }

    public void HandleLivesAddPressed() {
        var lifeCurrency = Inventory.instance.GetCurrency(CurrencyType.Lives) as LifeCurrency;
        lifeCurrency.Adjust(1);
    }

    public void HandleLivesSubPressed() {
        var lifeCurrency = Inventory.instance.GetCurrency(CurrencyType.Lives) as LifeCurrency;
        lifeCurrency.Adjust(-1);
    }

    public void HandleResetSavePressed() {
		SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
		dialog.SetMessage(SystemLocalizationSettings.main.resetSavePrompt);
		// Runs only if the reset option is chosen; the cancel option has a null callback and just
		// closes the prompt.
		dialog.AddOption(SystemLocalizationSettings.main.resetSaveButton, delegate { 
			Destroy(this.gameObject);
			Main.instance.ResetProgress();
		});
		dialog.AddOption(SystemLocalizationSettings.main.cancelButton, null);
    }

	public void HandleClearDownloadedContentPressed() {
		SimpleDialog dialog = DialogManager.ShowDialog<SimpleDialog>();
		dialog.SetMessage(SystemLocalizationSettings.main.clearDownloadedContentPrompt);
		dialog.AddOption(SystemLocalizationSettings.main.clearButton, delegate {
			Destroy(this.gameObject);
			// Order: close settings, clear downloaded content, then reload the game.
			ContentManager.instance.ClearDownloadedContent();
			Main.instance.ReloadGame();
		});
		dialog.AddOption(SystemLocalizationSettings.main.cancelButton, null);
	}

	public void HandleFacebookToggled() {
		// The dialog closes before logout starts; success and failure each report through a new
		// SimpleDialog.
		Destroy(gameObject);

		FacebookService.instance.LogOut(
			delegate {
				SimpleDialog.Show(SocialLocalizationSettings.main.loggedOutOfFacebookMessage);
			},
			delegate(string error) {
				SimpleDialog.Show(SocialLocalizationSettings.main.errorLoggingOutOfFacebookMessage);
			});
	}	

	public void HandleSurveyPressed() {
		Application.OpenURL("https://www.surveymonkey.com/r/8JJ5T5B");
	}

	public void HandlePrivacyPolicyPressed() {
        Application.OpenURL("http://www.gamestudio.example/privacy-policy/");
	}

	public void HandleTOSPressed() {
		Application.OpenURL("http://www.gamestudio.example/terms-of-service/");
	}

    public void HandleRepeaterSpeedChange(float rate) {
        // RepeaterState.timeScale is static, so the rate applies globally; the dialog then closes.
        RepeaterState.timeScale = rate;
        HandleClosePressed();
    }

    public void HandleSoundToggle(bool value) {
        AudioManager.instance.soundVolume = value ? 1 : 0;
    }

    public void HandleMusicToggle(bool value) {
        AudioManager.instance.musicVolume = value ? 1 : 0;
    }

    #region IBackButtonReceiver

    public void OnBackButtonPressed() {
        HandleClosePressed();
    }

    #endregion

    #region Easter eggs

    /// <summary>
    /// All taps of a series must land within 2 seconds of its first tap, because _lastTapTime is
    /// set only when a series starts. Taps at 100.0, 100.5, 101.0, 101.5 and 101.9 count 1 to 5,
    /// and the fifth opens the reset prompt; a tap at 102.1 instead restarts the count at 1.
    /// </summary>
    public void OnHiddenResetButtonPressed() {
        double currentTap = TimeUtils.GetUnixTimeStampInSeconds();

        // Not a close enough combo, start a new series
        if (currentTap - _lastTapTime > 2) {
            _lastTapTime = currentTap;
            _tapCount = 1;
        }
        // Increment count, if it reaches threshold, offer to reset the save
        else if (++_tapCount >= _tapThreshold) {
            HandleResetSavePressed();

            _tapCount = 0;
            // Zeroing the time makes the next tap start a fresh series, since any current
            // timestamp is more than 2 past zero.
            _lastTapTime = 0;
        }
    }
    #endregion
}
