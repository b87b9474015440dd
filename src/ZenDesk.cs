/*
 * Opens player support either through the Zendesk SDK or through a web help page. ShowHelpCenter
 * and ShowRequestCreation first initialize the SDK once per component instance, registering the
 * player anonymously with their email, player ID and custom fields. OpenZenDeskUrl instead opens a
 * fixed help-page address with device, OS, app version, player ID and platform added as query
 * arguments. Awake stores the component in a static so other code can reach it through instance.
 */
using UnityEngine;
using System;
using System.Collections;

using SoltaVex.Core;

/// <summary>
/// ZenDesk interface. Interfaces the script with the ZendeskSDK for player support.
/// </summary>
public class ZenDesk : MonoBehaviour {
	static ZenDesk _instance;
	public static ZenDesk instance {
		get { return _instance; }
	}

	private const string ZEN_DESK_URL = "https://support-desk.example/hc/en-us?is_mobile=false";

	private bool _authenticated;

	void Awake() {
		_instance = this;
	}
	void AuthenticateZenDesk() {
		if (string.IsNullOrEmpty (PlayerProgress.instance.userEmailAddress)) {
			// Throws before any SDK setup when no email is stored, so the exception reaches
			// callers of ShowHelpCenter and ShowRequestCreation and nothing opens.
			throw new InvalidOperationException("Cannot authenticate for ZenDesk without an email address.");
		}

		if (!_authenticated) {
			ZendeskSDK.ZDKConfig.Initialize(gameObject, "https://support-desk.example", "YOUR_ZENDESK_APP_ID", "YOUR_ZENDESK_CLIENT_ID");

			ZendeskSDK.ZDKConfig.AuthenticateAnonymousIdentity(string.Empty, PlayerProgress.instance.userEmailAddress, PlayerID.GetUnhashedPlayerID());

			// These numbers serve as the keys of the custom fields sent below.
			int playerId = 24980148;
			int gameVersion = 25726578;
			int deviceModel = 36922128;
			int osVersion = 36927728;

			Hashtable customFields = new Hashtable();
			customFields.Add(playerId, PlayerID.GetUnhashedPlayerID());
			customFields.Add(gameVersion, Application.version);
			customFields.Add(deviceModel, SystemInfo.deviceModel);
			customFields.Add(osVersion, SystemInfo.operatingSystem);

			ZendeskSDK.ZDKConfig.SetCustomFields(customFields);

			_authenticated = true;
		}
	}
	void OnZendeskCallback(string results) {
		ZendeskSDK.ZDKConfig.CallbackResponse(results);
	}
	public void ShowHelpCenter() {
		AuthenticateZenDesk();

		ZendeskSDK.ZDKHelpCenter.ShowHelpCenter();
	}
	public void ShowRequestCreation() {
		AuthenticateZenDesk ();

		ZendeskSDK.ZDKRequests.ShowRequestCreation();
	}
	public void OpenZenDeskUrl() {
		Application.OpenURL(GetZenDeskUrl());
	}
	string GetZenDeskUrl() {
		string platform = string.Empty;
		if(Application.isEditor) {
			platform = "editor";
		}
		else if(Application.platform == RuntimePlatform.Android) {
			platform = "android";
		}
		else if(Application.platform == RuntimePlatform.IPhonePlayer) {
			platform = "ios";
		}

		string argumentField = string.Empty;
		// The address already carries a query string, so the arguments begin with an ampersand.
		// Each value is URL-escaped, and platform stays empty on platforms not listed.
		argumentField += "&deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel) + "&";
		argumentField += "deviceOS=" + WWW.EscapeURL(SystemInfo.operatingSystem) + "&";
		argumentField += "version=" + WWW.EscapeURL(Application.version) + "&";
		argumentField += "platformId=" + WWW.EscapeURL(PlayerID.GetUnhashedPlayerID()) + "&";
		argumentField += "platform=" + WWW.EscapeURL(platform);
		
		return ZEN_DESK_URL + argumentField;
	}
}
