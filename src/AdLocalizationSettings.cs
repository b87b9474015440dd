/*
 * Holds the localizable strings shown when an ad watch completes or fails, reachable through a
 * static accessor.
 */
using SoltaVex.Services.Localization;
using UnityEngine;

[CreateAssetMenu]
public class AdLocalizationSettings : ScriptableObject {

	[Header("Advertisement")]
	public LocalizableString adWatchComplete;
	public LocalizableString adWatchFailed;

	public static AdLocalizationSettings main{
		get{
			return Main.instance.localizationSettings.adLocalizationSettings;
		}
	}
}
