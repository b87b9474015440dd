/*
 * Loads campaigns from JSON content and keeps one cached instance per campaign type behind static
 * lazy properties. Each campaign holds an ordered list of world identifiers. Its worlds are loaded
 * on first read and cached; the editing methods clear that cache and mark the campaign dirty
 * whenever they change the list. GetLevelRange walks forward through levels and across worlds.
 * ClearLoadedCampaigns unloads world bundles and drops the core, special and weekly caches, so the
 * next read reloads them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Campaign : DBItem
{
    [SerializeField] private string _name;
    [SerializeField] private List<string> _worldIdentifiers;

    /// <summary>
    /// Built lazily by worlds and set back to null whenever the identifier list changes, so the
    /// next read loads worlds in the new order.
    /// </summary>
    private ReadOnlyCollection<World> _worldsCache;

    /// <summary>
    /// Loaded from campaigns/core.json on first read. campaignType is assigned here because it is a
    /// property with a private setter, which JsonUtility does not fill in.
    /// </summary>
    private static Campaign _coreCampaignCache;
    public static Campaign coreCampaign
    {
        get
        {
            if (_coreCampaignCache == null)
            {
                _coreCampaignCache = LoadCampaign("core");
                _coreCampaignCache.campaignType = CampaignType.Core;
            }
            return _coreCampaignCache;
        }
    }

    private static Campaign _specialCampaignCache;
    public static Campaign specialCampaign
    {
        get
        {
            if (_specialCampaignCache == null)
            {
                _specialCampaignCache = LoadCampaign("special");
                _specialCampaignCache.campaignType = CampaignType.Special;
            }
            return _specialCampaignCache;
        }
    }

    private static Campaign _weeklyCampaignCache;
    public static Campaign weeklyCampaign
    {
        get
        {
            if (_weeklyCampaignCache == null)
            {
                _weeklyCampaignCache = LoadCampaign("weekly");
                _weeklyCampaignCache.campaignType = CampaignType.Weekly;
            }
            return _weeklyCampaignCache;
        }
    }

    private static Campaign _editorCampaignCache;
    public static Campaign editorCampaign
    {
        get
        {
            if (_editorCampaignCache == null)
            {
                _editorCampaignCache = LoadCampaign("editor");
                _editorCampaignCache.campaignType = CampaignType.Special;
            }
            return _editorCampaignCache;
        }
    }

    /// <summary>
    /// Reads campaigns/&lt;name&gt;.json through ContentManager and copies the serialized _name
    /// into DBItem.name, using "Campaign" when it is null or empty.
    /// </summary>
    internal static Campaign LoadCampaign(string campaignFilename)
    {
        var json = ContentManager.instance.GetTextForFile("campaigns/" + campaignFilename + ".json");
        var campaign = JsonUtility.FromJson<Campaign>(json);
        campaign.name = !string.IsNullOrEmpty(campaign._name) ? campaign._name : "Campaign";
        return campaign;
    }

    public Campaign()
    {
        _worldIdentifiers = new List<string>();
    }

    public int worldCount {
        get { return _worldIdentifiers.Count; }
    }

    public ReadOnlyCollection<World> worlds {
        // Loads each identifier with World.LoadWorld in list order, then reuses the resulting list
        // until an edit clears _worldsCache.
        get { return _worldsCache ?? (_worldsCache = _worldIdentifiers.Select(x => World.LoadWorld(this, x)).ToList().AsReadOnly()); }
    }

    public CampaignType campaignType { get; private set; }

    /// <summary>
    /// The generator yields a trailing null only when it never met toLevel. A null last element
    /// therefore means the target is not ahead of fromLevel, for example when toLevel is in an
    /// earlier world.
    /// </summary>
    public static List<Level> GetLevelRange(LevelReference fromLevel, LevelReference toLevel)
    {
        List<Level> levels = GetLevelRangeGenerator(fromLevel, toLevel).ToList();
        if (levels.LastOrDefault() == null)
        {
            throw new System.InvalidOperationException("Cannot get level range since " + toLevel.level.ToString() + " can't be reached from " + fromLevel.level.ToString() + ".");
        }

        return levels;
    }

    /// <summary>
    /// Yields fromLevel and then every later level through nextLevel: a world's regular levels,
    /// then its egg level, then null. After that it continues at level 0 of the next world, and it
    /// stops right after yielding the level that equals toLevel.
    /// </summary>
    private static IEnumerable<Level> GetLevelRangeGenerator(LevelReference fromLevel, LevelReference toLevel)
    {
        Level cLevel = fromLevel.level;
        World cWorld = fromLevel.worldReference.world;
        while (cWorld != null)
        {
            while (cLevel != null)
            {
                yield return cLevel;

                if (cLevel.levelReference.Equals(toLevel))
                {
                    yield break;
                }

                cLevel = cLevel.nextLevel;
            }

            // Get the first level of the next world
            cWorld = cWorld.nextWorld;
            cLevel = cWorld != null ? cWorld.levels[0] : null;
        }

        // Sentinel that GetLevelRange checks to detect that toLevel was not reached.
        yield return null;
    }

    public static void ClearLoadedCampaigns()
    {
        // Reading these properties first loads any campaign that is not cached yet, and then
        // unloads its worlds.
        UnloadCampaignWorlds(coreCampaign);
        UnloadCampaignWorlds(specialCampaign);
        UnloadCampaignWorlds(weeklyCampaign);

        _coreCampaignCache = null;
        _weeklyCampaignCache = null;
        _specialCampaignCache = null;
    }

    private static void UnloadCampaignWorlds(Campaign campaign)
    {
        foreach(World world in campaign.worlds)
        {
            if (world.isBundleLoaded)
            {
                world.UnloadWorldBundle();
            }
        }
    }

    /// <summary>
    /// Returns null for a type with no case here.
    /// </summary>
    public static Campaign GetCampaign(CampaignType type)
    {
        switch (type) {
            case CampaignType.Core:
                return Campaign.coreCampaign;
            case CampaignType.Special:
                return Campaign.specialCampaign;
            case CampaignType.Weekly:
                return Campaign.weeklyCampaign;
            case CampaignType.Editor:
                return Campaign.editorCampaign;
        }
        
        return null;
    }

    public override void Dirty(bool yes)
    {
        base.Dirty(yes);
    }

    public void AddWorld(string worldName)
    {
        _worldIdentifiers.Add(worldName);
        _worldsCache = null;
        Dirty(true);
    }

    public void AddWorldAt(string worldName, int index)
    {
        _worldIdentifiers.Insert(index, worldName);
        _worldsCache = null;
        Dirty(true);
    }

    public bool HasWorld(string worldName) {
        return _worldIdentifiers.Contains(worldName);
    }

    /// <summary>
    /// targetIndex counts slots before the removal. Example: moving index 1 to 3 in [A,B,C,D]
    /// removes B, giving [A,C,D], then inserts B at 2, giving [A,C,B,D]. B lands just before the
    /// element that was at 3, which is why a forward move subtracts one.
    /// </summary>
    public void MoveWorld(int worldIndex, int targetIndex)
    {
        string movedWorldName = _worldIdentifiers[worldIndex];
        if (targetIndex <= worldIndex)
        {
            _worldIdentifiers.RemoveAt(worldIndex);
            _worldIdentifiers.Insert(targetIndex, movedWorldName);
        }
        else
        {
            _worldIdentifiers.RemoveAt(worldIndex);
            _worldIdentifiers.Insert(targetIndex - 1, movedWorldName);
        }

        _worldsCache = null;
        Dirty(true);
    }

    public void RemoveWorld(int worldIndex)
    {
        _worldIdentifiers.RemoveAt(worldIndex);
        _worldsCache = null;
        Dirty(true);
    }

    public void RemoveWorld(string worldName)
    {
        // Removes only the first matching identifier, and still marks the campaign dirty when
        // nothing matched.
        _worldIdentifiers.Remove(worldName);
        _worldsCache = null;
        Dirty(true);
    }

    public void RenameWorld(string worldName, string s)
    {
        // Reading worlds.Count builds the world cache. Only the first matching identifier is
        // renamed, and nothing is marked dirty when there is no match.
        for (int i = 0; i < worlds.Count; i++)
        {
            if (_worldIdentifiers[i] == worldName)
            {
                _worldIdentifiers[i] = s;
                _worldsCache = null;
                Dirty(true);
                break;
            }
        }
    }

    public void UpdateWorld(int index, string worldName)
    {
        _worldIdentifiers[index] = worldName;
        _worldsCache = null;
        Dirty(true);
    }
}
