/*
 * Arranges campaigns, worlds and levels loaded from JSON files under Resources into an editable
 * hierarchy. Start loads all data, wires drag-and-drop handlers on the worlds and levels listings
 * and builds the mechanic filter. Pressing a campaign fills the worlds listing, and pressing a
 * world fills the levels listing. Each press also refills the one shared unassigned listing, whose
 * slotPrefab records whether it currently holds worlds or levels. Drops from that listing link an
 * item into the selected parent, and drops within a listing reorder it. Edits mark the save button
 * with an asterisk until SavePressed writes JSON back under Assets/Resources.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Hatched;
using UnityEngine;
using UnityEngine.UI;

public class CampaignEditor : MonoBehaviour
{
#region Editors

    /// <summary>
    /// Editing a level, exporting screenshots or making a new level hands control to this editor
    /// and hides this screen.
    /// </summary>
    [SerializeField, Header("Core References")]
    private LevelEditor _levelEditor;
    [SerializeField]
    private GameObject _container;
    /// <summary>
    /// Kept visible while ListLocalUnassignedLevels rebuilds the unassigned listing.
    /// </summary>
    [SerializeField]
    private GameObject _processingOverlay;

    /// <summary>
    /// A trailing asterisk on this label marks unsaved changes for the whole screen.
    /// </summary>
    [SerializeField, Header("UI References")]
    private Text _saveButtonText;


    [SerializeField]
    private EditorListing _campaignsListing;

    [SerializeField]
    private EditorListing _worldsListing;

    [SerializeField]
    private EditorListing _levelsListing;

    /// <summary>
    /// Holds either worlds or levels. Its slotPrefab is swapped to match, and comparing it with
    /// _levelsListing.slotPrefab tells whether levels are currently shown.
    /// </summary>
    [SerializeField]
    private EditorListing _unassignedListing;

    [SerializeField]
    private DropDownSelector _filterDropDown;

    /// <summary>
    /// Mechanic types that InitializeFilter leaves out of the filter drop-down.
    /// </summary>
    [SerializeField]
    private List<MechanicType> _filterBlacklist;
    [SerializeField]
    private RectTransform _thumbnailCache;
    [SerializeField]
    private Text _unassignedListingHeaderText;

    #endregion

    /// <summary>
    /// Every campaign, world and level found in Resources, assigned or not; the listings only show
    /// subsets of these.
    /// </summary>
    private List<Campaign> _campaigns = new List<Campaign>();
    private List<World> _worlds = new List<World>();
    private List<Level> _levels = new List<Level>();

    /// <summary>
    /// The highlighted slot at each tier, or null when nothing at that tier is selected.
    /// </summary>
    private CampaignSlot _selectedCampaign = null;
    private WorldSlot _selectedWorld = null;
    private LevelSlot _selectedLevel = null;

    /// <summary>
    /// Set between a slot's drag-begin and drag-end events; Update uses it to draw drop indicators.
    /// </summary>
    private bool _isDraggingSlot = false;
    private EditorListingSlot _dragSlot = null;

    /// <summary>
    /// When this is MechanicType.Error, FilterUnassignedLevels decides by _currentCustomFilter
    /// instead.
    /// </summary>
    private MechanicType _currentMechFilter;

    /// <summary>
    /// Custom key of the chosen filter element; FilterUnassignedLevels acts only on "None" and
    /// "Peak".
    /// </summary>
    private string _currentCustomFilter;

    void Start()
    {
        // The caching flags and the thumbnail cache are set before LoadLocalData, so the loads
        // made there run with them in place.
        Level.cachesLevels = true;
        World.cachesWorlds = true;
        LevelSlot.thumbnailCache = _thumbnailCache;
        LoadLocalData();

        _worldsListing.Show(false);
        _levelsListing.Show(false);
        _unassignedListing.Show(false);

        // Each drop whitelist accepts either a reorder within the same listing or a slot dragged
        // in from the unassigned listing.
        _worldsListing.onDrop += AssignWorldToCampaign;
        _worldsListing.onRemove += RemoveWorldFromCampaign;
        _worldsListing.dropWhitelist.Add(AllowReorderingWorld);
        _worldsListing.dropWhitelist.Add(AllowUnassignedWorld);

        _levelsListing.onDrop += AssignLevelToWorld;
        _levelsListing.onRemove += RemoveLevelFromWorld;
        _levelsListing.dropWhitelist.Add(AllowReorderingLevel);
        _levelsListing.dropWhitelist.Add(AllowUnassignedLevel);

        InitializeFilter();

        _processingOverlay.SetActive(false);
    }

    public void Show(bool yes) {
        _container.SetActive(yes);
    }

    /// <summary>
    /// Searches the levels listing first, then the unassigned listing, where the type check is
    /// needed because it may hold world slots. If neither listing has the level, nothing happens.
    /// </summary>
    public void UpdateLevelSlot(string levelName) {
        LevelSlot slot = _levelsListing.GetSlot(s => (s as LevelSlot).level.name == levelName) as LevelSlot;
        if (slot == null) {
            slot = _unassignedListing.GetSlot(s => s is LevelSlot && (s as LevelSlot).level.name == levelName) as LevelSlot;
        }

        if (slot != null) {
            slot.UpdateThumbnail();
            slot.Reinitialize();
        }
    }

    /// <summary>
    /// While the screen is visible and a slot is being dragged, the drop indicators follow the
    /// mouse every frame.
    /// </summary>
    void Update() {
        if (!_container.activeSelf) {
            return;
        }

        if (_isDraggingSlot && _dragSlot != null) {
            _levelsListing.ShowDropIndicator(_dragSlot, Input.mousePosition);
            _worldsListing.ShowDropIndicator(_dragSlot, Input.mousePosition);
        }
    }

    /// <summary>
    /// Campaigns load first so each world can find the campaign that lists it, then worlds load so
    /// each level can find its world. FirstOrDefault yields null for an item no parent lists, which
    /// leaves it unassigned. Only campaigns get slots here.
    /// </summary>
    private void LoadLocalData() {
        _campaignsListing.Clear();

        // Load campaigns
        TextAsset[] files = Resources.LoadAll<TextAsset>("Data/Features/Data/campaigns");
        foreach (TextAsset file in files) {
            Campaign c = Campaign.LoadCampaign(file.name);
            // The campaign's name is taken from its asset file name.
            c.name = file.name;
            c.onDirty += DataChanged;
            _campaigns.Add(c);

            _campaignsListing.AddSlot<CampaignSlot>((slot) => {
                slot.Initialize(c);
                slot.onPress += CampaignPressed;
                slot.onDragBegin += SlotDragBegin;
                slot.onDragEnd += SlotDragEnd;
                slot.Dirty(c.isDirty);
            });
        }

        // Load worlds
        files = Resources.LoadAll<TextAsset>("Data/Features/Data/worlds");
        foreach (TextAsset file in files) {
            World w = World.LoadWorld(_campaigns.FirstOrDefault(c => c.HasWorld(file.name)), file.name);
            w.onDirty += DataChanged;
            _worlds.Add(w);
        }

        // Load levels
        files = Resources.LoadAll<TextAsset>("Data/Features/Data/levels");
        foreach (TextAsset file in files) {
            Level l = Level.LoadLevel(_worlds.FirstOrDefault(w => w.HasLevel(file.name)), file.name);
            l.onDirty += DataChanged;
            _levels.Add(l);
        }
    }

    /// <summary>
    /// Picks up level files added since loading and skips names already known. When any were added,
    /// it sorts levels by name and rebuilds the unassigned listing only if that listing currently
    /// shows levels.
    /// </summary>
    public void DetectNewLocalLevelData() {
        bool newData = false;

        // Load levels
        TextAsset[] files = Resources.LoadAll<TextAsset>("Data/Features/Data/levels");
        foreach (TextAsset file in files) {
            if (_levels.Any(lvl => lvl.name == file.name)) {
                continue;
            }

            Level l = Level.LoadLevel(_worlds.FirstOrDefault(w => w.HasLevel(file.name)), file.name);
            l.onDirty += DataChanged;
            _levels.Add(l);

            newData = true;
        }

        if (newData) {
            _levels.Sort(CompareLevelNames);

            if (_unassignedListing.slotPrefab == _levelsListing.slotPrefab) {
                StartCoroutine(ListLocalUnassignedLevels());
            }
        }
    }

    private int CompareLevelNames(Level a, Level b) {
        return a.name.CompareTo(b.name);
    }

    /// <summary>
    /// Appends the asterisk only once. A campaign or world sender also gets its slot marked dirty;
    /// any other sender affects only the button.
    /// </summary>
    private void DataChanged(DBItem sender, System.EventArgs e) {
        if (!_saveButtonText.text.EndsWith("*")) {
            _saveButtonText.text += "*";
        }

        Campaign campaign = sender as Campaign;
        if (campaign != null) {
            EditorListingSlot slot = _campaignsListing.GetSlot(s => (s as CampaignSlot).campaign == campaign);
            slot.Dirty(yes: true);
            return;
        }

        World world = sender as World;
        if (world != null) {
            EditorListingSlot slot = _worldsListing.GetSlot(s => (s as WorldSlot).world == world);
            slot.Dirty(yes: true);
            return;
        }
    }

    /// <summary>
    /// Writes each dirty world, then each dirty campaign, as pretty-printed JsonUtility JSON and
    /// clears its dirty flag. A slot marker is cleared only when that item is currently listed.
    /// </summary>
    public void SavePressed() {
        foreach (World world in _worlds) {
            if (!world.isDirty) {
                continue;
            }

            ExportFile("worlds", world.name, JsonUtility.ToJson(world, prettyPrint: true));
            world.Dirty(false);
            EditorListingSlot slot = _worldsListing.GetSlot(s => (s as WorldSlot).world == world);
            if (slot != null) {
                slot.Dirty(false);
            }
        }

        foreach (Campaign campaign in _campaigns) {
            if (!campaign.isDirty) {
                continue;
            }

            ExportFile("campaigns", campaign.name, JsonUtility.ToJson(campaign, prettyPrint: true));
            campaign.Dirty(false);
            EditorListingSlot slot = _campaignsListing.GetSlot(s => (s as CampaignSlot).campaign == campaign);
            if (slot != null) {
                slot.Dirty(false);
            }
        }

        // Trim strips asterisks from both ends of the label.
        _saveButtonText.text = _saveButtonText.text.Trim(new char[] {'*'});
    }

    /// <summary>
    /// The path is relative to the working directory. For example, ("worlds", "W1", json) writes
    /// Assets/Resources/Data/Features/Data/worlds/W1.json, and FileMode.Create replaces any
    /// existing file.
    /// </summary>
    private void ExportFile(string folderName, string fileName, string json) {
        string filePath = "Assets/Resources/Data/Features/Data/" + folderName + "/" + fileName + ".json";

        Debug.Log("ExportFile to: " + filePath + "\n" + json);

        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));

        using (FileStream fileStream = new FileStream(filePath, FileMode.Create)) {
            fileStream.SetLength(0);
            using (StreamWriter writer = new StreamWriter(fileStream)) {
                writer.Write(json);
            }
        }
    }

    /// <summary>
    /// Clears both child listings, hides the levels listing and switches the shared unassigned
    /// listing to worlds. It then moves the highlight to the pressed campaign and adds one slot per
    /// world in campaign order.
    /// </summary>
    void CampaignPressed(EditorListingSlot sender, System.EventArgs e) {
        _worldsListing.Show(yes: true);
        _worldsListing.Clear();

        _levelsListing.Show(false);
        _levelsListing.Clear();

        ListLocalUnassignedWorlds();

        if (_selectedCampaign != null) {
            _selectedCampaign.Select(false);
        }

        _selectedCampaign = sender as CampaignSlot;
        _selectedCampaign.Select(true);

        foreach (World w in _selectedCampaign.campaign.worlds) {
            _worldsListing.AddSlot<WorldSlot>((slot) => {
                slot.Initialize(w);
                slot.onPress += WorldPressed;
                slot.onDragBegin += SlotDragBegin;
                slot.onDragEnd += SlotDragEnd;
                slot.Dirty(w.isDirty);
            });
        }
    }

    /// <summary>
    /// Refills the levels listing with the world's levels in order and appends its egg level slot
    /// last. The unassigned levels are rebuilt by a coroutine, so they appear at least a frame
    /// later.
    /// </summary>
    void WorldPressed(EditorListingSlot sender, System.EventArgs e) {
        _levelsListing.Show(true);
        _levelsListing.Clear();

        StartCoroutine(ListLocalUnassignedLevels());

        DeselectWorld();
        _selectedWorld = sender as WorldSlot;
        _selectedWorld.Select(true);

        foreach (Level l in _selectedWorld.world.levels) {
            _levelsListing.AddSlot<LevelSlot>((slot) => {
                slot.Initialize(l);
                slot.onPress += LevelPressed;
                slot.onEdit += LevelEditPressed;
                slot.onDragBegin += SlotDragBegin;
                slot.onDragEnd += SlotDragEnd;
                slot.Dirty(l.isDirty);
            });
        }

        Level eggLevel = _selectedWorld.world.eggLevelInfo.level;
        _levelsListing.AddSlot<LevelSlot>((slot) => {
            slot.Initialize(eggLevel);
            slot.onPress += LevelPressed;
            slot.onEdit += LevelEditPressed;
            slot.onDragBegin += SlotDragBegin;
            slot.onDragEnd += SlotDragEnd;
            slot.Dirty(eggLevel.isDirty);
        });
    }

    void LevelPressed(EditorListingSlot sender, System.EventArgs e) {
        DeselectLevel();
        _selectedLevel = sender as LevelSlot;
        _selectedLevel.Select(true);
    }

    /// <summary>
    /// Selects the slot first so the level stays highlighted, then hands the level to the level
    /// editor and hides this screen.
    /// </summary>
    void LevelEditPressed(EditorListingSlot sender, System.EventArgs e) {
        LevelPressed(sender, e);
        _levelEditor.LoadLevel((sender as LevelSlot).level);
        _levelEditor.Show(true);
        Show(false);
    }

    /// <summary>
    /// A world counts as unassigned when no campaign lists its name. The filter drop-down is
    /// disabled because filtering applies only to levels.
    /// </summary>
    private void ListLocalUnassignedWorlds() {
        _unassignedListing.Show(true);
        _unassignedListing.Clear();
        _unassignedListing.slotPrefab = _worldsListing.slotPrefab;
        _unassignedListingHeaderText.text = "UNASSIGNED WORLDS";

        foreach (World w in _worlds) {
            if (_campaigns.Any(c => c.HasWorld(w.name))) {
                continue;
            }
            Debug.Log("Unassigned world: " + w.name);

            _unassignedListing.AddSlot<WorldSlot>((slot) => {
                slot.Initialize(w);
                slot.onPress += UnassignedWorldPressed;
                slot.onDragBegin += SlotDragBegin;
                slot.onDragEnd += SlotDragEnd;
                slot.Dirty(w.isDirty);
            });
        }

        ToggleFilterDropDown(false);
    }

    /// <summary>
    /// A level counts as unassigned when no world lists its name. The filter is reapplied to the
    /// fresh slots before the overlay is hidden.
    /// </summary>
    IEnumerator ListLocalUnassignedLevels() {
        _processingOverlay.SetActive(true);


        // Need a frame to breathe after showing the overlay
        yield return null;

        _unassignedListing.Show(true);
        _unassignedListing.Clear();
        _unassignedListing.slotPrefab = _levelsListing.slotPrefab;
        _unassignedListingHeaderText.text = "UNASSIGNED LEVELS";

        foreach (Level l in _levels) {
            if(_worlds.Any(w => w.HasLevel(l.name))) {
                continue;
            }

            _unassignedListing.AddSlot<LevelSlot>((slot) => {
                slot.Initialize(l);
                slot.onPress += UnassignedLevelPressed;
                slot.onEdit += UnassignedLevelEditPressed;
                slot.onDragBegin += SlotDragBegin;
                slot.onDragEnd += SlotDragEnd;
                slot.Dirty(l.isDirty);
            });
        }

        ToggleFilterDropDown(true);

        FilterUnassignedLevels();
        _processingOverlay.SetActive(false);

    }

    void UnassignedWorldPressed(EditorListingSlot sender, System.EventArgs e) {

    }

    void UnassignedLevelPressed(EditorListingSlot sender, System.EventArgs e) {
    }

    /// <summary>
    /// Clears the level selection because this slot does not belong to the levels listing.
    /// </summary>
    void UnassignedLevelEditPressed(EditorListingSlot sender, System.EventArgs e) {
        DeselectLevel();
        _levelEditor.LoadLevel((sender as LevelSlot).level);
        _levelEditor.Show(true);
        Show(false);
    }

    /// <summary>
    /// Acts on the selected world slot, not on the sender. It unlinks the world on both sides, the
    /// campaign's list and the world's back-reference, destroys the slot and refills the unassigned
    /// worlds.
    /// </summary>
    private void RemoveWorldFromCampaign(EditorListing sender, System.EventArgs e) {
        if (_selectedWorld == null) {
            return;
        }

        Debug.Log("Remove world: " + _selectedWorld.world.name);
        _selectedWorld.RemoveFromListing();
        _selectedWorld.onPress -= WorldPressed;

        _selectedWorld.world.campaign.RemoveWorld(_selectedWorld.world.name);
        _selectedWorld.world.LinkToCampaign(null);

        _worldsListing.RemoveSlot(_selectedWorld);
        DestroyImmediate(_selectedWorld.gameObject);
        _selectedWorld = null;

        _levelsListing.Show(false);
        _levelsListing.Clear();

        ListLocalUnassignedWorlds();
    }

    /// <summary>
    /// Unlinks the selected level from its world on both sides and moves its slot to the top of the
    /// unassigned listing. It then refreshes the remaining level slots and rebuilds the unassigned
    /// levels from the data.
    /// </summary>
    private void RemoveLevelFromWorld(EditorListing sender, System.EventArgs e) {
        if (_selectedLevel == null) {
            return;
        }

        Debug.Log("Remove level: " + _selectedLevel.level.name);
        _selectedLevel.RemoveFromListing();
        _selectedLevel.onPress -= LevelPressed;

        _selectedLevel.level.world.RemoveLevel(_selectedLevel.level.name);
        _selectedLevel.level.LinkToWorld(null);

        _levelsListing.RemoveSlot(_selectedLevel);
        _unassignedListing.AddSlot(_selectedLevel, 0);
        DeselectLevel();
        sender.ReinitializeAllSlots();

        StartCoroutine(ListLocalUnassignedLevels());
    }

    /// <summary>
    /// A slot from the unassigned listing has its press handler swapped, is linked to the selected
    /// campaign and is inserted at the drop index. Any other drop is a reorder, and dropping at the
    /// world's own index or the one after it changes nothing. For example, a world at index 2
    /// dropped at 2 or 3 returns early. In every remaining case, the world is reselected by name
    /// and its levels are shown.
    /// </summary>
    private void AssignWorldToCampaign(EditorListing sender, EditorSlotChangeArgs e) {
        Debug.Log("World dropped into slot index: " + e.dropIndex);

        WorldSlot slot = e.slot as WorldSlot;
        if (e.slot.listing == _unassignedListing) {
            e.slot.RemoveFromListing();
            e.slot.onPress -= UnassignedWorldPressed;
            e.slot.onPress += WorldPressed;

            slot.world.LinkToCampaign(_selectedCampaign.campaign);

            _selectedCampaign.campaign.AddWorldAt(slot.world.name, e.dropIndex);
            sender.AddSlot(e.slot, e.dropIndex);
            sender.ReinitializeAllSlots();
        }
        else {
            if (slot.world.indexInCampaign == e.dropIndex || slot.world.indexInCampaign == e.dropIndex-1) {
                return;
            }

            _selectedCampaign.campaign.MoveWorld(slot.world.indexInCampaign, e.dropIndex);
            CampaignPressed(_selectedCampaign, null);
        }

        DeselectLevel();
        _selectedWorld = sender.GetSlot(s => (s as WorldSlot).world.name == slot.world.name) as WorldSlot;
        _selectedWorld.Select(true);

        WorldPressed(_selectedWorld, null);
    }

    /// <summary>
    /// Follows the same rules as AssignWorldToCampaign, with one difference. A level whose
    /// indexInWorld is -1 dropped at index 0 is not treated as a no-op, because -1 would otherwise
    /// equal dropIndex-1.
    /// </summary>
    private void AssignLevelToWorld(EditorListing sender, EditorSlotChangeArgs e) {
        Debug.Log("Level dropped into slot index: " + e.dropIndex);

        LevelSlot slot = e.slot as LevelSlot;
        if (e.slot.listing == _unassignedListing) {
            e.slot.RemoveFromListing();
            e.slot.onPress -= UnassignedLevelPressed;
            e.slot.onPress += LevelPressed;

            slot.level.LinkToWorld(_selectedWorld.world);
            _selectedWorld.world.AddLevelAt(e.dropIndex, slot.level.name);
            sender.AddSlot(e.slot, e.dropIndex);
            sender.ReinitializeAllSlots();
        }
        else {
            if (slot.level.indexInWorld == e.dropIndex || (slot.level.indexInWorld != -1 && slot.level.indexInWorld == e.dropIndex-1)) {
                return;
            }

            _selectedWorld.world.MoveLevel(slot.level.indexInWorld, e.dropIndex);
            WorldPressed(_selectedWorld, null);
        }

        DeselectLevel();
        _selectedLevel = sender.GetSlot(s => (s as LevelSlot).level.name == slot.level.name) as LevelSlot;
        _selectedLevel.Select(true);

        LevelPressed(_selectedLevel, null);
    }

    /// <summary>
    /// The drag state is shared by all four listings, so only one slot is tracked at a time.
    /// </summary>
    private void SlotDragBegin(EditorListingSlot sender, System.EventArgs e) {
        _isDraggingSlot = true;
        _dragSlot = sender;
    }

    /// <summary>
    /// Indicators are removed from every listing because the drag may have passed over any of them.
    /// </summary>
    private void SlotDragEnd(EditorListingSlot sender, System.EventArgs e) {
        _isDraggingSlot = false;
        _dragSlot = null;

        _campaignsListing.RemoveDropIndicator();
        _worldsListing.RemoveDropIndicator();
        _levelsListing.RemoveDropIndicator();
        _unassignedListing.RemoveDropIndicator();
    }

    /// <summary>
    /// Passes only objects that carry a WorldSlot from the unassigned listing.
    /// </summary>
    private bool AllowUnassignedWorld(GameObject go) {
        WorldSlot slot;
        return go.TryGetComponent(out slot) && slot.listing == _unassignedListing;
    }

    private bool AllowUnassignedLevel(GameObject go) {
        LevelSlot slot;
        return go.TryGetComponent(out slot) && slot.listing == _unassignedListing;
    }

    /// <summary>
    /// Passes only objects that carry a WorldSlot already in the worlds listing, which allows
    /// reordering.
    /// </summary>
    private bool AllowReorderingWorld(GameObject go) {
        WorldSlot slot;
        return go.TryGetComponent(out slot) && slot.listing == _worldsListing;
    }

    private bool AllowReorderingLevel(GameObject go) {
        LevelSlot slot;
        return go.TryGetComponent(out slot) && slot.listing == _levelsListing;
    }

    /// <summary>
    /// Adds one element per MechanicType not in the blacklist, then appends the custom "Peak" and
    /// "None" elements at the end.
    /// </summary>
    private void InitializeFilter() {
        _filterDropDown.onSelect += OnFilterSelect;
        foreach (MechanicType type in System.Enum.GetValues(typeof(MechanicType))) {
            if (_filterBlacklist.Any(x => x == type)) {
                continue;
            }

            _filterDropDown.AddElement<FilterElement>(element => {
                element.Initialize(type);
            });
        }

        _filterDropDown.AddElement<FilterElement>(element => {
            element.Initialize("Peak","Peak Levels");
        });

          _filterDropDown.AddElement<FilterElement>(element => {
            element.Initialize("None", "No Filter");
        });
    }

    /// <summary>
    /// Runs only while the unassigned listing shows levels. Under an Error mechanic filter, "None"
    /// shows every slot, "Peak" keeps levels with isPeak set, and any other key leaves the current
    /// filtering unchanged. Otherwise a level is kept if any of its space mechanics matches the
    /// chosen type.
    /// </summary>
    private void FilterUnassignedLevels() {
        if (_unassignedListing.slotPrefab == _levelsListing.slotPrefab) {
            if (_currentMechFilter == MechanicType.Error) {
                if (_currentCustomFilter == "None") {
                    _unassignedListing.FilterSlots(slot => true);
                }
                else if (_currentCustomFilter == "Peak") {
                    _unassignedListing.FilterSlots(slot => {
                        Level level = (slot as LevelSlot).level;
                        return level.isPeak;
                    });
                }
                return;
            }

            _unassignedListing.FilterSlots(slot => {
                Level level = (slot as LevelSlot).level;
                return level.spaceMechanics.Any(mech => mech.type == _currentMechFilter);
            });
        }
    }

    /// <summary>
    /// The label shows the mechanic name or the element's custom display text. With neither set,
    /// the label is left as it was.
    /// </summary>
    private void OnFilterSelect(DropDownSelector sender, DropDownArgs e) {
        FilterElement fe = e.element as FilterElement;
        _currentMechFilter = fe.mechanicType;
        _currentCustomFilter = fe.customType;

        if (_currentMechFilter != MechanicType.Error) {
            sender.SetLabel("Filter: " + _currentMechFilter);
        }
        else if (_currentCustomFilter != string.Empty) {
            sender.SetLabel(fe.customDisplayText);
        }

        sender.Close();
        FilterUnassignedLevels();
    }

    /// <summary>
    /// Closes the drop-down before disabling it so it is not left open while unusable.
    /// </summary>
    private void ToggleFilterDropDown(bool on) {
        if (on) {
            _filterDropDown.Enable();
        }
        else {
            _filterDropDown.Close();
            _filterDropDown.Disable();
        }
    }

    #region Utils

    private void DeselectWorld() {
        if (_selectedWorld != null) {
            _selectedWorld.Select(false);
            _selectedWorld = null;
        }
    }

    private void DeselectLevel() {
        if (_selectedLevel != null) {
            _selectedLevel.Select(false);
            _selectedLevel = null;
        }
    }

    /// <summary>
    /// Hides this screen before the level editor starts its export.
    /// </summary>
    public void ExportScreenshotsPressed() {
        _container.SetActive(false);
        _levelEditor.Show(true);
        _levelEditor.ExportScreenshotsPressed();
    }

    public void NewLevelPressed() {
        _container.SetActive(false);
        _levelEditor.Show(true);
        _levelEditor.Reset();
    }


    #endregion
}
