/*
 * Builds the Editor scene out of code and drives its level and campaign editors through the same
 * calls their UI events make, then checks the JSON files they write and what the game reads back
 * from them. EditorScene is used in a fixed order: construct it (which points Application.dataPath
 * at a project folder and makes it the working directory), add content files with Content, call
 * Build to assemble the hierarchy and run the first frame, then use the input helpers; Dispose
 * restores the directory and clears static caches. Fill and Make give every unset serialized field
 * a blank object, list or asset, recursing to a bounded depth. Errors is the static
 * GameScene.Errors list, shared with the game scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// The Editor scene built from code with blank art: the level editor (12 item rows, mechanic and region rows, free
    /// power-up slots, the 9x12 grid of spaces) and the campaign editor with its four listings, wired as the scene wires
    /// its UI events. The editors work in a project folder, as in the Unity editor: it is the working directory (they save
    /// to Assets/Resources/Data/Features/Data/... under it) and Application.dataPath is its Assets (Resources reads there).
    /// Its content files are served by ContentManager as raw game data listed in the local content manifest.
    /// </summary>
    internal sealed class EditorScene : IDisposable
    {
        /// <summary>
        /// DeclaredOnly makes each GetFields call return only the fields of that one type; Fill
        /// climbs BaseType itself, so each inherited field is visited exactly once.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// The mechanic rows Build creates, in this order, each named after its type.
        /// </summary>
        public static readonly MechanicType[] Mechanics = { MechanicType.Breakable, MechanicType.Blocker, MechanicType.Clearable, MechanicType.Spacer };

        /// <summary>
        /// Captured when the object is created, before the constructor changes directory, so
        /// Dispose can put it back and later tests do not run inside the project.
        /// </summary>
        readonly string _cwd = Directory.GetCurrentDirectory();
        /// <summary>
        /// Project is the folder above Application.dataPath; Data is where Content writes files and
        /// where the editors save.
        /// </summary>
        public readonly string Project, Data;
        public List<string> Errors { get { return GameScene.Errors; } }
        /// <summary>
        /// Grows with every Content call; the manifest is rewritten from the whole list each time,
        /// so earlier files stay listed.
        /// </summary>
        readonly List<ContentManifest.RawGameDataInfo> _files = new List<ContentManifest.RawGameDataInfo>();
        public LevelEditor levels;
        public CampaignEditor campaigns;

        /// <summary>A fresh engine and project; or (begin false) the project of the running game, next to its scenes.</summary>
        public EditorScene(bool begin = true)
        {
            // With begin false the dataPath already set by a running game is kept, so the editor
            // and the game share one project, and statics and errors are left as they are.
            if (begin)
            {
                // dataPath must be set before Project is derived from it below.
                Application.dataPath = Path.Combine(TestSupport.Begin(), "project", "Assets");
                ClearStatics();
                Errors.Clear();
            }
            // For example, ".../project/Assets" gives ".../project"; this holds in both branches.
            Project = Path.GetDirectoryName(Application.dataPath);
            Data = Path.Combine(Project, "Assets", "Resources", "Data", "Features", "Data");
            // CreateDirectory makes every missing parent and does nothing for a folder that
            // exists, so a second scene on the same project is fine.
            Directory.CreateDirectory(Data);
            // Relative save paths used by the editors now resolve under Project.
            Directory.SetCurrentDirectory(Project);
        }

        public void Dispose()
        {
            // The directory goes back first, then the statics are cleared.
            Directory.SetCurrentDirectory(_cwd);
            ClearStatics();
        }

        // The campaign editor switches the level and world caches on for good; the next test starts without them.
        static void ClearStatics()
        {
            // The flags go off first, then the stored level, world and thumbnail tables are
            // dropped by reflection, so nothing cached by one test reaches the next.
            Level.cachesLevels = false;
            World.cachesWorlds = false;
            TestSupport.Set(typeof(Level), "_loadedLevels", null);
            TestSupport.Set(typeof(World), "_loadedWorlds", null);
            TestSupport.Set(typeof(LevelSlot), "thumbnails", null);
            TestSupport.FreshProcess();
        }

        /// <summary>A content file (campaigns/x.json, worlds/x.json, levels/x.json) in the project, served by ContentManager.</summary>
        public EditorScene Content(string relativePath, string json)
        {
            // relativePath such as "levels/seed.json" lands under Data; its folder is created
            // first because File.WriteAllText does not create folders.
            string path = Path.Combine(Data, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
            _files.Add(new ContentManifest.RawGameDataInfo { relativePath = relativePath, path = path, timestamp = 1 });
            // The manifest is written with the full list; returning this lets a test chain Content
            // calls before Build.
            ContentManager.instance.WriteContentManifest(ContentManifestType.Local, new ContentManifest(null, null, _files));
            return this;
        }

        /// <summary>
        /// Reads from the same Data folder the editors save into; File.ReadAllText throws if the
        /// editor did not write the file.
        /// </summary>
        public string Saved(string relativePath) { return File.ReadAllText(Path.Combine(Data, relativePath)); }

        /// <summary>Builds the scene and runs its first frame (Start).</summary>
        public EditorScene Build()
        {
            // The root carries the Canvas, and every UI part below is parented under it.
            var root = new GameObject("Editor", typeof(RectTransform), typeof(Canvas));
            new GameObject("Main Camera", typeof(Camera));
            // The campaign editor is created bare, with no Fill, because the level editor needs a
            // reference to it now, while its own fields are set and filled only at the end of
            // Build.
            campaigns = Bare<CampaignEditor>(root.transform, "CampaignEditor");
            // The level editor gets twelve item sprite sets, one per item value, plus drop-weight
            // and scoring assets read from JSON; Part fills every other reference with blank
            // objects.
            levels = Part<LevelEditor>(root.transform, "LevelEditor", e => Set(e, "_campaignEditor", campaigns,
                "_itemSprites", Enumerable.Range(0, 12).Select(i => (ItemSpriteSet)Make(typeof(ItemSpriteSet), null, "", 0)).ToArray(),
                "_itemDropWeights", ServicesScene.Asset<ItemDropWeightTable>("{\"_weightsPerItem\":[5,3,2,1,1,1,1,1,1,1,1,1]}"),
                "_itemScoring", ServicesScene.Asset<ItemScoreSettings>("{\"_scoreForValue\":[10,20,30,40,50,60,70,80,90,100,110,120],\"_scoreForObjective\":7,"
                    + "\"_scoreForMechanic\":[{\"_type\":100,\"_pointsForDurabilityLevel\":[15,25,35]}]}"),
                "_levelTypeMovesToggle", Part<Toggle>(root.transform, "ToggleMoves"), "_levelTypeTimedToggle", Part<Toggle>(root.transform, "ToggleTimed"),
                "_itemPrefab", Prefab<EditorBoardItem>(), "_mechanicPrefab", Prefab<EditorBoardMechanic>(), "_regionPrefab", Prefab<EditorBoardRegion>(),
                "_fileSelectorSlotPrefab", Prefab<EditorFileSelectorSlot>(),
                "_itemObjectivePrefab", Prefab<EditorItemObjectiveEntry>(o => Set(o, "_itemObjectiveSelectionPrefab", Prefab<EditorItemObjectiveSelector>()))));
            // Each level-type toggle calls UpdateLevelType with itself, as the scene's event
            // wiring does.
            foreach (var toggle in new[] { "_levelTypeMovesToggle", "_levelTypeTimedToggle" }.Select(f => TestSupport.Get<Toggle>(levels, f)))
                toggle.onValueChanged.AddListener(on => levels.UpdateLevelType(toggle));
            // Twelve item rows, Item1 to Item12, each with _value set to its number; Row later
            // finds a row by that value.
            for (int v = 1; v <= 12; v++) { int value = v; Part<EditorItemDisplay>(Get<Transform>(levels, "_itemUIContainer"), "Item" + v, d => Set(d, "_value", value)); }
            foreach (var type in Mechanics)
            {
                // The row's _toggle exists here only because Part has already run Fill on the row.
                var row = Part<EditorMechanicDisplay>(Get<Transform>(levels, "_mechanicUIContainer"), type.ToString(), d => Set(d, "_type", type));
                Get<Toggle>(row, "_toggle").onValueChanged.AddListener(on => row.ToggleObjectiveStatus());
            }
            // Three region rows, Region0 to Region2, each with its own type drop-down built from a
            // RegionTypeElement prefab.
            for (int r = 0; r < 3; r++)
            {
                var row = Part<EditorRegionDisplay>(Get<Transform>(levels, "_regionUIContainer"), "Region" + r, d => Set(d, "_typeDropDown",
                    Part<DropDownSelector>(d.transform, "Type", s => Set(s, "_elementPrefab", Prefab<RegionTypeElement>()))));
                // A visibility change calls OnVisibilityToggled on the row it belongs to.
                Get<Toggle>(row, "_visibilityToggle").onValueChanged.AddListener(on => row.OnVisibilityToggled());
            }
            // One free power-up slot for each of these three types; the tests only use Swap.
            foreach (var type in new[] { PowerupType.Swap, PowerupType.Destroy, PowerupType.Upgrade })
                Part<EditorFreePowerupSlot>(Get<Transform>(levels, "_freePowerupContainer"), type.ToString(), s => Set(s, "_type", type));
            // 108 spaces in row-major order, so Space(col, row) is child row*9+col; for example
            // (2,1) is child 11.
            for (int i = 0; i < 9 * 12; i++) Part<EditorBoardSpace>(Get<Transform>(levels, "_spaceContainer"), "Space" + i);

            // The thumbnail prefab gets four Layer children, and the fourth (GetChild(3), Layer3)
            // gets four Edge children of its own.
            var thumb = Engine.CreatePrefab("Thumbnail");
            for (int i = 0; i < 4; i++) new GameObject("Layer" + i, typeof(RectTransform)).transform.SetParent(thumb.transform, false);
            for (int i = 0; i < 4; i++) new GameObject("Edge" + i, typeof(RectTransform)).transform.SetParent(thumb.transform.GetChild(3), false);
            // One LevelSlot prefab is shared by the levels listing and the unassigned listing.
            var levelSlot = Prefab<LevelSlot>(s => Set(s, "_thumbContainerPrefab", thumb,
                "_thumbItemPrefab", Engine.CreatePrefab("ThumbItem", typeof(Image)), "_thumbMechanicPrefab", Engine.CreatePrefab("ThumbMechanic", typeof(Image))));
            var c = campaigns;
            // Each listing is named after its slot prefab plus "s", so both level listings are
            // named "LevelSlots".
            Set(c, "_levelEditor", levels, "_campaignsListing", Listing(c, Prefab<CampaignSlot>()), "_worldsListing", Listing(c, Prefab<WorldSlot>()),
                "_levelsListing", Listing(c, levelSlot), "_unassignedListing", Listing(c, levelSlot),
                "_filterDropDown", Part<DropDownSelector>(c.transform, "Filter", s => Set(s, "_elementPrefab", Prefab<FilterElement>())));
            // Fill runs only after Set, so the listings and references just set are non-null and
            // are skipped.
            Fill(c, c.gameObject, 0);
            // Fill makes these panels as active blank objects; they are hidden so they start
            // closed, and the third test relies on that when it checks which panel LoadPressed
            // opens.
            foreach (var popup in new[] { "_unsavedChangesDialog", "_unsavedChangesTestDialog", "_fileSelectorPanel", "_minMaxItemPanel" })
                TestSupport.Get<GameObject>(levels, popup).SetActive(false);
            // The first frame runs Start on the components built above.
            Engine.Frame();
            return this;
        }

        static EditorListing Listing(CampaignEditor c, GameObject slot)
        {
            return Part<EditorListing>(c.transform, slot.name + "s", l => Set(l, "_slotPrefab", slot));
        }

        // ---- input, as the EventSystem and the InputFields deliver it ----

        public EditorBoardSpace Space(int col, int row) { return Get<Transform>(levels, "_spaceContainer").GetChild(row * 9 + col).GetComponent<EditorBoardSpace>(); }
        /// <summary>
        /// A left-button pointer-down on one space starts painting; Enter then extends the stroke
        /// to the spaces passed over.
        /// </summary>
        public void Press(int col, int row) { Space(col, row).OnPointerDown(new PointerEventData(null) { button = PointerEventData.InputButton.Left }); }
        public void Enter(int col, int row) { Space(col, row).OnPointerEnter(new PointerEventData(null)); }

        public void Release()
        {
            // The button-up flag is raised for exactly one frame and then cleared, so the release
            // is seen only in that frame.
            Input.mouseButtonsUp[0] = true;
            Engine.Frame();
            Input.mouseButtonsUp[0] = false;
        }

        /// <summary>
        /// Children are searched in order and the first match is returned; First throws if no row
        /// matches.
        /// </summary>
        public T Row<T>(string container, Func<T, bool> which) where T : Component
        {
            return Get<Transform>(levels, container).Cast<Transform>().Select(t => t.GetComponent<T>()).First(which);
        }

        /// <summary>
        /// Sets the text and then calls the end-edit handler directly, where the scene's InputField
        /// event would call it.
        /// </summary>
        public static void Type(InputField field, string text, Action endEdit) { field.text = text; endEdit(); }

        /// <summary>Presses a drop-down entry (region type, level filter) by its label.</summary>
        public static void Choose(DropDownSelector dropDown, string label)
        {
            // The label must match the element's _text exactly; First throws if no element does.
            Get<Transform>(dropDown, "_elementContainer").Cast<Transform>().Select(t => t.GetComponent<DropDownElement>())
                .First(e => Get<Text>(e, "_text").text == label).OnClick();
        }

        /// <summary>Drags a listing slot onto a listing, dropped above its first slot (index 0) or below its last.</summary>
        public static void Drop(EditorListingSlot slot, EditorListing onto, bool top)
        {
            // pointerDrag carries the dragged slot's object, and only the vertical position
            // differs between a top and a bottom drop.
            onto.OnDrop(new PointerEventData(null) { pointerDrag = slot.gameObject, position = new Vector2(Screen.width / 2f, top ? Screen.height : 0f) });
        }

        /// <summary>
        /// One frame is added on top of the rounded-up count so that at least the full duration
        /// passes; the tests wait 1.1 s before reading _errorLog or saving.
        /// </summary>
        public void RunSeconds(float seconds) { Engine.Run(Mathf.CeilToInt(seconds / Engine.frameTime) + 1); }

        // ---- building blocks ----

        public static T Get<T>(object target, string field) { return TestSupport.Get<T>(target, field); }

        /// <summary>
        /// fieldsAndValues alternates field name and value.
        /// </summary>
        static void Set(object target, params object[] fieldsAndValues) { GameScene.Set(target, fieldsAndValues); }

        /// <summary>A scene object of T under parent: setup sets what matters, blank objects fill the other references.</summary>
        static T Part<T>(Transform parent, string name, Action<T> setup = null) where T : Component
        {
            // setup runs before Fill, so fields set by setup are left alone and only the rest get
            // blank objects.
            var c = Bare<T>(parent, name);
            setup?.Invoke(c);
            Fill(c, c.gameObject, 0);
            return c;
        }

        static T Bare<T>(Transform parent, string name) where T : Component
        {
            // A RectTransform is added for UI layout; worldPositionStays is false, so the object
            // keeps its local layout under the parent.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        static GameObject Prefab<T>(Action<T> setup = null) where T : Component
        {
            // The prefab is named after the component type, and Listing names listings after that
            // name.
            var go = Engine.CreatePrefab(typeof(T).Name, typeof(RectTransform), typeof(T));
            setup?.Invoke(go.GetComponent<T>());
            Fill(go.GetComponent<T>(), go, 0);
            return go;
        }

        /// <summary>
        /// Fill stops climbing at these namespaces, and Make adds components from them without
        /// filling their fields.
        /// </summary>
        static bool IsEngine(Type t) { return t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro"); }

        /// <summary>Gives each empty serialized field of a game object what the scene would hold: blank objects, empty lists.</summary>
        static void Fill(object target, GameObject owner, int depth)
        {
            // Climbs from the object's own type up to its first engine base, such as
            // MonoBehaviour, so only fields declared in game code are filled.
            for (var t = target.GetType(); t != null && t != typeof(object) && !IsEngine(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    // Fields that are neither public nor SerializeField are skipped, and so are
                    // readonly fields and delegate-typed fields.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object v = f.GetValue(target);
                    // A Unity object is compared through Object's overloaded != so that destroyed
                    // objects count as empty; any other non-null value is kept.
                    if (v is Object ? (Object)v != null : v != null) continue;
                    // The child is named after the field without its leading underscores; for
                    // example "_toggle" becomes "toggle".
                    object made = Make(f.FieldType, owner, f.Name.TrimStart('_'), depth);
                    // A null result, for example for an int, an abstract type or beyond the depth
                    // limit, leaves the field unchanged.
                    if (made != null) f.SetValue(target, made);
                }
        }

        static object Make(Type type, GameObject owner, string name, int depth)
        {
            // Strings become empty, and List<T> fields get a new empty list.
            if (type == typeof(string)) return "";
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
            if (type.IsArray)
            {
                var element = type.GetElementType();
                // Arrays of Unity objects get three elements named name0 to name2, each made the
                // same way, so _difficultyDisplays holds three displays; other arrays are empty.
                var array = Array.CreateInstance(element, typeof(Object).IsAssignableFrom(element) ? 3 : 0);
                for (int i = 0; i < array.Length; i++) array.SetValue(Make(element, owner, name + i, depth), i);
                return array;
            }
            // An 8x8 texture is wrapped as a sprite with its pivot at the corner.
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero);
            // Assets are made even without an owner; they are filled with a null owner, so their
            // GameObject and component fields stay null.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var asset = ScriptableObject.CreateInstance(type);
                Fill(asset, null, depth + 1);
                return asset;
            }
            // Recursion ends here: without an owner, or deeper than 3 levels below the Part or
            // Prefab that started it, no object is made.
            if (owner == null || depth > 3) return null;
            // A GameObject or concrete component becomes a new child of the owner, named after the
            // field.
            if (type == typeof(GameObject) || (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
            {
                var go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return go;
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                var c = go.AddComponent(type);
                // Engine components such as Text or Toggle are added as they are; game components
                // are filled one level deeper.
                if (!IsEngine(type)) Fill(c, go, depth + 1);
                return c;
            }
            return null;
        }
    }

    public class EditorTests
    {
        [Fact]
        public void LevelEditorPaintsALevelSavesItAsJsonAndLoadsItBackTheSame()
        {
            // One empty level file is listed in the manifest before the scene is built.
            using (var s = new EditorScene().Content("levels/seed.json", "{}").Build())
            {
                var editor = s.levels;
                var errorLog = EditorScene.Get<Text>(editor, "_errorLog");
                // The file later checked is mylevel1.json, so the saved name loses the space and
                // the hyphen.
                EditorScene.Type(EditorScene.Get<InputField>(editor, "_levelNameInput"), "my level-1", editor.UpdateLevelName);
                editor.GenerateInitialDropWeights();
                s.RunSeconds(1.1f);
                Assert.Contains("A score target is missing.", errorLog.text);
                editor.SavePressed();
                // With the score target missing, pressing Save writes no file.
                Assert.False(File.Exists(Path.Combine(s.Data, "levels", "mylevel1.json")));

                // Items (value 4) painted by a press and a drag, then mechanics, then a region.
                s.Row<EditorItemDisplay>("_itemUIContainer", d => d.value == 4).Select();
                // Press at (1,1), drag onto (2,1), release: two items of value 4, as checked
                // below.
                s.Press(1, 1);
                s.Enter(2, 1);
                s.Release();
                var breakable = s.Row<EditorMechanicDisplay>("_mechanicUIContainer", d => d.type == MechanicType.Breakable);
                breakable.Select();
                s.Press(3, 3);
                s.Enter(4, 3);
                s.Release();
                // A Breakable objective count of 2 shows up below as "Breakable:2:1".
                EditorScene.Type(EditorScene.Get<InputField>(breakable, "_input"), "2", breakable.UpdateObjectiveCount);
                var region = s.Row<EditorRegionDisplay>("_regionUIContainer", r => r.index == 1);
                // Region row 1 is given the FTUE_Mask type before its base is selected and one
                // space is painted.
                EditorScene.Choose(EditorScene.Get<DropDownSelector>(region, "_typeDropDown"), "FTUE_Mask");
                region.OnBaseSelect();
                s.Press(5, 5);
                s.Release();

                // An item objective (make 3 of value 5), a move limit, a free power-up.
                editor.HandleItemObjectiveAddButtonPressed();
                // FindObjectOfType is enough because the add button has made exactly one entry.
                var entry = Object.FindObjectOfType<EditorItemObjectiveEntry>();
                entry.OnImageClicked();
                Object.FindObjectOfType<EditorItemObjectiveSelector>().HandleObjectiveSelected(5);
                EditorScene.Type(EditorScene.Get<InputField>(entry, "_itemObjectiveCountText"), "3", entry.RefreshItemObjectiveCount);
                var easy = EditorScene.Get<EditorDifficultyDisplay[]>(editor, "_difficultyDisplays")[0];
                // Only the first difficulty's move limit is typed; the other two keep 25, as
                // checked below.
                EditorScene.Type(EditorScene.Get<InputField>(easy, "_movesInput"), "30", easy.UpdateMoves);
                var swap = s.Row<EditorFreePowerupSlot>("_freePowerupContainer", p => p.type == PowerupType.Swap);
                EditorScene.Type(EditorScene.Get<InputField>(swap, "_input"), "2", swap.OnEndEdit);
                // Drop weights are generated again after painting, and the error log is read only
                // after the wait.
                editor.GenerateInitialDropWeights();
                s.RunSeconds(1.1f);
                // The log reads "None" once the level is complete.
                Assert.Equal("None", errorLog.text);

                editor.SavePressed();
                string json = s.Saved("levels/mylevel1.json");
                var level = JsonUtility.FromJson<Level>(json);
                Assert.Equal(new[] { "1,1:4", "2,1:4" }, level.items.Select(i => i.pos.col + "," + i.pos.row + ":" + i.value));
                Assert.Equal(new[] { "3,3:Breakable:1", "4,3:Breakable:1" }, level.spaceMechanics.Select(m => m.pos.col + "," + m.pos.row + ":" + m.type + ":" + m.detail));
                var saved = level.regions.Single().GetValue<LevelRegion>();
                Assert.Equal(RegionType.FTUE_Mask, saved.type);
                Assert.Equal(1, saved.index);
                Assert.Equal("5,5", string.Join(" ", saved.spaces.Select(p => p.col + "," + p.row)));
                Assert.Equal(new[] { "MakeItem:3:5", "Breakable:2:1" }, level.objectives.Select(o => o.spaceType + ":" + o.amount + ":" + o.detail));
                Assert.Equal(new[] { 30, 25, 25 }, level.difficulties.Select(d => d.limit));
                // 15 is the first entry of _pointsForDurabilityLevel and 50 the fifth entry of
                // _scoreForValue in the scoring asset Build installs; the other two scores are
                // checked unchanged.
                Assert.Equal(new[] { 2 * 15 + 3 * 50, 10000, 15000 }, level.difficulties.Select(d => d.score));
                Assert.Equal("Swap:2", string.Join(" ", level.freePowerups.Select(p => p.type + ":" + p.amount)));
                Assert.Equal(9 * 12 - 2, level.initialDrops.Sum());

                // A new level clears the board; loading the file back and saving it again writes the same JSON.
                editor.ResetPressed();
                // Unity's == is used so that a destroyed item also counts as none.
                Assert.True(s.Space(1, 1).item == null);
                editor.LoadPressed();
                // The selector slot with file data and the name mylevel1 is clicked, which loads
                // it.
                Object.FindObjectsOfType<EditorFileSelectorSlot>().Single(f => f.fileData != null && f.levelName == "mylevel1").OnPointerClick(null);
                Assert.Equal(4, s.Space(2, 1).item.value);
                s.RunSeconds(1.1f);
                editor.SavePressed();
                // Saving the reloaded level must reproduce the first file text exactly.
                Assert.Equal(json, s.Saved("levels/mylevel1.json"));
                Assert.Empty(s.Errors);
            }
        }
        [Fact]
        public void CampaignEditorMovesAWorldIntoACampaignAndALevelIntoAWorldAndSavesWhatTheGameLoads()
        {
            using (var s = new EditorScene())
            {
                // The core campaign starts with only w1; each world has one level and an egg
                // level, and every level file is a 7x9 board.
                s.Content("campaigns/core.json", "{\"_name\":\"core\",\"_worldIdentifiers\":[\"w1\"]}");
                foreach (var w in new[] { "w1", "w2" })
                    s.Content("worlds/" + w + ".json", "{\"_eggLevelInfo\":{\"_starsRequired\":3,\"_levelIdentifier\":\"" + w + "_egg\"},\"_levelIdentifiers\":[\"" + w + "_01\"],\"_bundleName\":\"" + w + "\"}");
                foreach (var l in new[] { "w1_01", "w1_egg", "w2_01", "w2_egg", "loose" }) s.Content("levels/" + l + ".json", "{\"columns\":7,\"rows\":9}");
                s.Build();
                var editor = s.campaigns;
                var worlds = EditorScene.Get<EditorListing>(editor, "_worldsListing");
                var levels = EditorScene.Get<EditorListing>(editor, "_levelsListing");
                var unassigned = EditorScene.Get<EditorListing>(editor, "_unassignedListing");

                // The only campaign slot is pressed so that its worlds fill the worlds listing.
                EditorScene.Get<EditorListing>(editor, "_campaignsListing").GetSlot(c => true).OnPress();
                EditorScene.Drop(unassigned.GetSlot(w => ((WorldSlot)w).world.name == "w2"), worlds, true);
                // A frame runs between the two drops.
                Engine.Frame();
                EditorScene.Drop(unassigned.GetSlot(l => ((LevelSlot)l).level.name == "loose"), levels, true);
                // The trailing asterisk marks unsaved changes, and it is gone after Save.
                Assert.EndsWith("*", EditorScene.Get<Text>(editor, "_saveButtonText").text);
                editor.SavePressed();
                Assert.Equal("", EditorScene.Get<Text>(editor, "_saveButtonText").text);

                // The game, started afresh, reads the campaign and world files back through ContentManager.
                Level.cachesLevels = World.cachesWorlds = false;
                TestSupport.Set(typeof(Campaign), "_coreCampaignCache", null);
                var campaign = Campaign.GetCampaign(CampaignType.Core);
                // w2 comes first because it was dropped at the top of the listing.
                Assert.Equal(new[] { "w2", "w1" }, campaign.worlds.Select(w => w.name));
                Assert.Equal(new[] { "loose", "w2_01" }, campaign.worlds[0].levels.Select(l => l.name));
                Assert.Equal("w2_egg", campaign.worlds[0].eggLevelInfo.levelIdentifier);
                Assert.Equal(new[] { "w1_01" }, campaign.worlds[1].levels.Select(l => l.name));
                Assert.Empty(s.Errors);
            }
        }
        [Fact]
        public void ABlockerTakesNoItemAndAnUnsavedDurabilityEditMakesLoadAskFirst()
        {
            using (var s = new EditorScene().Content("levels/seed.json", "{}").Build())
            {
                var editor = s.levels;
                // A 9x12 level with one value-2 item at (4,4) and a score target, so the only
                // error is gone.
                var level = new Level { name = "rocks", columns = 9, rows = 12 };
                level.items.Add(new LevelItemSetting { pos = new BoardPosition(4, 4), value = 2 });
                level.difficulties[0].score = 100;
                editor.LoadLevel(level);
                var blocker = s.Row<EditorMechanicDisplay>("_mechanicUIContainer", d => d.type == MechanicType.Blocker);
                blocker.Select();
                s.Press(4, 4);                                  // the rock wipes the item under it
                s.Release();
                Assert.True(s.Space(4, 4).item == null);
                s.Row<EditorItemDisplay>("_itemUIContainer", d => d.value == 2).Select();
                s.Press(4, 4);                                  // and takes none
                Assert.True(s.Space(4, 4).item == null);
                Assert.Equal(MechanicType.Blocker, s.Space(4, 4).mechanics.Single().type);
                s.RunSeconds(1.1f);
                editor.SavePressed();
                // After a save with nothing pending, the button reads plain "Save".
                Assert.Equal("Save", EditorScene.Get<Text>(editor, "_saveButtonText").text);

                // The rock's durability, changed in the details panel, is an unsaved change: Load asks first.
                blocker.Select();
                s.Press(4, 4);
                var details = EditorScene.Get<EditorMechanicDetailsDisplay>(editor, "_mechanicDetails");
                // The details panel's durability is set to 3, and this edit reaches the mechanic
                // on the space.
                EditorScene.Type(EditorScene.Get<InputField>(details, "_detailInput"), "3", details.OnDetailChange);
                Assert.Equal(3, s.Space(4, 4).mechanics.Single().detail);
                editor.LoadPressed();
                // With an unsaved change, Load opens the dialog and not the file selector.
                Assert.True(EditorScene.Get<GameObject>(editor, "_unsavedChangesDialog").activeSelf);
                Assert.False(EditorScene.Get<GameObject>(editor, "_fileSelectorPanel").activeSelf);
                editor.DiscardUnsavedChanges();                 // a new level, then the load goes on
                Assert.Empty(s.Space(4, 4).mechanics);
                Assert.True(EditorScene.Get<GameObject>(editor, "_fileSelectorPanel").activeSelf);
                Assert.Empty(s.Errors);
            }
        }

        [Fact]
        public void TestPlayLoadsTheGameWithTheEditedLevelAndReturnsToTheEditorWhenItEnds()
        {
            // Five board rows of item values; the bottom row begins with three 1s.
            var rows = new[] { "34343", "43434", "34343", "43434", "11143" };
            // The game screen is set up first, and EditorScene(false) then works in that game's
            // project.
            using (var game = new GameScreen(rows))
            using (var s = new EditorScene(false).Build())
            {
                var level = GameScene.Level(rows);
                level.name = "trial";
                level.objectives.Add(new LevelObjective { spaceType = MechanicType.MakeItem, detail = 2, amount = 1 });
                level.difficulties[0].score = 20;
                s.levels.LoadLevel(level);
                s.RunSeconds(1.1f);
                // The log must be clean before Test is pressed.
                Assert.Equal("None", EditorScene.Get<Text>(s.levels, "_errorLog").text);

                s.levels.TestPressed();
                // Runs until a game controller exists and it is the player's turn.
                game.Run(() => game.gc != null && game.state == GameState.PlayersTurn);
                // The editor's container stays hidden while the level is being played.
                Assert.False(EditorScene.Get<GameObject>(s.levels, "_container").activeSelf);
                var board = EditorScene.Get<Board>(game.gc, "_board");
                Assert.Equal("34343/43434/34343/43434/11143", GameScene.Values(board));
                // The level being played belongs to World.editorWorld.
                Assert.Same(World.editorWorld, EditorScene.Get<Level>(game.gc, "_levelData").world);

                // Three 1s merge into the 2 the objective asks for: the game is won and the editor comes back.
                foreach (var col in new[] { 0, 2 }) game.Tap(col, 4);
                // Runs until the game controller is gone; the editor container is then shown again
                // and the Game scene is unloaded.
                game.Run(() => game.gc == null);
                Assert.True(EditorScene.Get<GameObject>(s.levels, "_container").activeSelf);
                Assert.False(SceneManager.GetSceneByName("Game").isLoaded);
                Assert.Empty(GameScene.Errors);
            }
        }
    }
}
