/*
 * Groups the configuration for one world into an editor-created asset. It holds the world prefab
 * and name, the dragon that unlocks the world, roost dragon art, animation overrides and name, an
 * egg tint, a level background, ambience and a list of sequences. Every member is a read-only
 * property over a serialized field; nothing is computed here.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoltaVex.Hatched.Features.Sequences;
using UnityEngine;

[CreateAssetMenu]
public class WorldBundle : ScriptableObject
{
    [SerializeField]
    [Header("Config - World")]
    private WorldPrefabInfo _worldPrefab;
    
    [SerializeField]
    private string _worldName;
    
    [SerializeField]
    [Header("Config - Dragon that unlocks this world")]
    [Space(-10, order = 1), Header("Set to 'Error' if you intend to use the Atlas + Overrides below.", order = 2)] 
    private PowerupType _powerupDragon;
    
    [Space]
    [SerializeField] private SpriteAtlasAccessor _roostDragonAtlas;
    [SerializeField] private AnimatorOverrideController _roostDragonBodyAnimOverrides;
    [SerializeField] private AnimatorOverrideController _roostDragonFaceAnimOverrides;
    [SerializeField] private string _roostDragonName;
    
    [Header("Config - Misc Assets")]
    [SerializeField]
    private Color _eggTint;

    [SerializeField] private GameObject _levelBGPrefab;
    [SerializeField] private AudioClip _ambience;

    [SerializeField] private List<SequenceData> _ftueSequences;

    #region Properties

    public WorldPrefabInfo worldPrefab => _worldPrefab;
    public string worldName => _worldName;
    
    public PowerupType powerupDragon => _powerupDragon;
    public SpriteAtlasAccessor roostDragonAtlas => _roostDragonAtlas;
    public AnimatorOverrideController roostDragonBodyAnimOverrides => _roostDragonBodyAnimOverrides;
    public AnimatorOverrideController roostDragonFaceAnimOverrides => _roostDragonFaceAnimOverrides;
    public string roostDragonName => _roostDragonName;
    
    public Color eggTint => _eggTint;

    public GameObject levelBGPrefab => _levelBGPrefab;
    public AudioClip ambience => _ambience;

    /// <summary>
    /// Each access makes a new read-only wrapper over the live list, so later changes to the list
    /// show through.
    /// </summary>
    public ReadOnlyCollection<SequenceData> ftueSequences => _ftueSequences.AsReadOnly();

    #endregion
}
