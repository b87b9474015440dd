/*
 * Asset that points to a content file of daily reward data and loads it once, on first read.
 */
using UnityEngine;

[CreateAssetMenu()]
public class DailyRewardSettings : ScriptableObject
{
    [SerializeField] private string _dailyRewardDataContentPath;
    private DailyRewardData _dailyRewardDataCache;
    public DailyRewardData dailyRewardData {
        get
        {
            if (_dailyRewardDataCache == null)
            {
                // The data starts as an empty instance and is filled in from the JSON text at the
                // configured path; later reads return this same object.
                _dailyRewardDataCache = ScriptableObject.CreateInstance<DailyRewardData>();
                string contentsOfDataFile = ContentManager.instance.GetTextForFile(_dailyRewardDataContentPath);
                JsonUtility.FromJsonOverwrite(contentsOfDataFile, _dailyRewardDataCache);
            }
            return _dailyRewardDataCache;
        }
    }
}
