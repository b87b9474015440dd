using UnityEngine;

[System.Serializable]
public class SpinnerRewardDeck : WeightedDeckNoReplacement<SpinnerReward>
{
	public SpinnerReward fallbackReward
	{
		get { return _fallbackReward; }
	}
	
	[SerializeField]
	private SpinnerReward _fallbackReward;

	public SpinnerRewardDeck(SpinnerRewardDeck copyFrom) 
	{
        Copy(copyFrom);
	}

	public SpinnerRewardDeck()
	{
		// For serialization.
	}

	// Get a random spinner reward, making sure that it makes sense to show the player
	// (ie- no powerups they haven't unlocked yet)
	public override SpinnerReward PreSelectItem()
	{
        SpinnerReward reward = null;
		int i = 0;
        do {
			// Gives up after 99 draws and returns the fallback, so the fallback must itself be fit
			// to show.
			if((++i) == 100) {
				Debug.LogWarning("SpinnerRewardDeck can't find a valid reward entry. Defaulting to fallbackReward.");
				return _fallbackReward;
			}

			// Redraws while the drawn reward is a powerup the player has not unlocked yet.
			reward = base.PreSelectItem();
        } while(reward.type.IsPowerup() && !PlayerProgress.instance.HasProgressEvent(reward.type.ToPowerup().ToProgressEvent()));

        return reward;
	}
}
