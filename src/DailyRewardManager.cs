/*
 * Singleton that asks the backend to claim today's daily reward, unless this is the player's first
 * session. If the backend returns a pack, it opens the reward dialog. When claim is pressed there,
 * it shows and grants the pack's items one by one.
 */
using UnityEngine;

public class DailyRewardManager
{
    private static DailyRewardManager _instance;
    public static DailyRewardManager instance { get { return _instance ?? (_instance = new DailyRewardManager()); } }

	public void TryClaimDailyReward()
	{
        if (PlayerProgress.instance.isFirstSession)
            return;
            
        var rewardData = Main.instance.dailyRewardSettings.dailyRewardData;
        // The callback gets the pack, the day count and a reset value; the pack is null when there
        // is nothing to show.
        Main.instance.backendManager.ClaimDailyReward(rewardData.dailyRewards, (pack, days, reset) =>
        {
            if (pack != null)
            {
                var d = DialogManager.ShowDialog<DailyRewardDialog>();
                d.Initialize(rewardData, days, () =>
                {
                    var callQueue = new CallQueue();
                    // Each item is given with Give(false) only after its GetItemDialog closes, and
                    // only then does onComplete signal the queue.
                    callQueue.Each<StoreItem>(pack.storeItems, (item, onComplete) =>
                    {   
                        GetItemDialog.Show(item, () =>
                        {
                            item.Give(false);
                            onComplete();
                        });
                    });
                });
            }
        }, err =>
        {
        });
	}
}
