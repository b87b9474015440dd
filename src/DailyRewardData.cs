/*
 * Holds the serialized list of daily reward packs and exposes it as a read-only wrapper over that
 * same list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class DailyRewardData : ScriptableObject
{
    [SerializeField] private List<StorePack> _dailyRewards;
    public ReadOnlyCollection<StorePack> dailyRewards { get { return _dailyRewards.AsReadOnly(); } }
}
