/*
 * Groups the localizable strings used by the daily reward UI, such as its description, title, day
 * labels and claim button.
 */
using SoltaVex.Services.Localization;
using UnityEngine;

[CreateAssetMenu]
public class DailyRewardLocalizationSettings : ScriptableObject {

	[Header("Daily Rewards")]
	public LocalizableString dailyRewardDescription;
	public LocalizableString dailyRewardGetItem;
	public LocalizableString dailyRewardDayX;

	public LocalizableString dailyRewardToday;
	public LocalizableString dailyRewardTitle;
	public LocalizableString dailyRewardClaimButton;

}	
