/*
 * A listing row for a world that shows its index, name and level count; Reinitialize refreshes the
 * text from the same World.
 */
using UnityEngine;
using UnityEngine.UI;

public class WorldSlot : EditorListingSlot 
{
    [SerializeField]
    Text _indexText = null;

    [SerializeField]
    Text _nameText = null;

    [SerializeField]
    Text _levelCountText = null;

    World _world = null;

    public World world
    {
        get { return _world; }
    }

    public void Initialize(World world)
    {
        _world = world;

        // Worlds that do not belong to a campaign get an empty index.
        _indexText.text = world.campaign != null ? _world.displayNumber.ZeroPad(2) : string.Empty;
        _nameText.text = _world.name;
        _levelCountText.text = _world.levels.Count.ZeroPad(2) + " Levels";
    }

    public override void Reinitialize()
    {
        Initialize(_world);
    }
}
