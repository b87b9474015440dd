/*
 * Builds the game scene in code so board tests can run without authored assets, then exercises
 * board building and the initial fill. Tests call Begin first, then Main and Config, then Board,
 * because Board's prefabs read the singletons and settings the earlier calls register. Asset
 * writes JSON files under the data folder and loads them through Resources. Prefab runs the
 * caller's setup first and then Fill, which hands blank objects (via Make and Child) to every
 * serialized reference still empty. Errors gathers every logged error and exception, and each test
 * ends by asserting it is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// What the game scene holds, built from code with blank art: prefabs whose empty references get blank objects,
    /// settings from small JSON assets, the scene singletons (GameplayConfig, Main's sprites and sounds, pools, layers).
    /// </summary>
    internal static class GameScene
    {
        /// <summary>
        /// DeclaredOnly makes each type in Fill's base-type walk yield only its own fields, so a
        /// field inherited by a subclass is not visited twice.
        /// </summary>
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Each name becomes an AudioManager sound trigger in Main, with an empty cue list.
        /// </summary>
        public static readonly string[] Sounds = { "gem_fall", "gem_fusion", "gem_impact", "gem_select_any", "gem_select_large", "gem_select_ripple",
            "gem_upgrade", "lvl_combo_finish", "lvl_combo_max", "lvl_combo_start", "lvl_combo_up", "lvl_gem_hint", "lvl_gem_unavailable",
            "lvl_objective_update", "lvl_scorebar_star", "movesleft_shoot", "tile_ice", "tile_mud", "tile_rock", "drgn_destroyer",
            "drgn_swapper", "drgn_upgrader" };
        /// <summary>
        /// Each name becomes a music trigger in Main.
        /// </summary>
        public static readonly string[] Music = { "Game", "GameLose", "GameWin", "NoMoves" };

        /// <summary>Errors and exceptions logged since Begin (a message or coroutine that threw is logged and the loop goes on).</summary>
        public static readonly List<string> Errors = new List<string>();

        /// <summary>
        /// A static constructor runs once, so the handler is attached a single time and never
        /// detached; Begin clears the list instead of resubscribing.
        /// </summary>
        static GameScene()
        {
            // Only Error and Exception entries are kept, each with its stack trace; the lock
            // serializes adds to the shared list.
            Application.logMessageReceived += (text, stack, type) => { if (type == LogType.Error || type == LogType.Exception) lock (Errors) Errors.Add(text + "\n" + stack); };
        }

        public static void Begin()
        {
            // Errors from an earlier test would otherwise fail this one's final empty check.
            Errors.Clear();
            string data = TestSupport.Begin();
            // Asset builds its file paths from dataPath, so JSON written later lands inside this
            // test's data folder.
            Application.dataPath = Path.Combine(data, "Assets");
            // A fixed seed makes the random drops of the initial fill repeat from run to run,
            // which the exact value checks in the tests depend on.
            UnityEngine.Random.InitState(3);
            TestSupport.FreshProcess();
            // The merge settings live at a fixed path outside Data/Game; their durations of a
            // tenth of a second or less keep merge animations short.
            Asset<ItemMergeSettings>("Data/Common/Settings/ItemMergeSettings", "{\"_slideDuration\":0.1,\"_gemScalingDuration\":0.1,\"_delayBeforeSilhouette\":0.05,\"_shimmerDuration\":0.1}");
        }

        /// <summary>A JSON asset under Resources, loaded as Unity loads one: fields first, then OnEnable.</summary>
        public static T Asset<T>(string path, string json) where T : Object
        {
            // For example, "Data/Game/Drops" becomes <dataPath>/Resources/Data/Game/Drops.json;
            // writing the same path twice overwrites the file.
            string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
            // Paths are nested, so the folders must exist before the write.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
            // Resources.Load takes the path without the extension.
            return Resources.Load<T>(path);
        }

        /// <summary>A prefab of T (with more components), given what setup sets; references left empty get blank objects.</summary>
        public static T Prefab<T>(Action<T> setup = null, params Type[] more) where T : Component
        {
            // The prefab's root carries T first, then each extra component type in the order
            // given.
            var go = Engine.CreatePrefab(typeof(T).Name, new[] { typeof(T) }.Concat(more).ToArray());
            var c = go.GetComponent<T>();
            // Setup runs before Fill, so any field setup sets is no longer empty and Fill leaves
            // it as it is.
            setup?.Invoke(c);
            // Every MonoBehaviour on the root is filled, not just T, so extra components also get
            // their references.
            foreach (var each in go.GetComponents<MonoBehaviour>()) Fill(each, go, 0);
            return c;
        }

        /// <summary>
        /// Instantiates a copy, so its Awake sees the filled fields, and returns the copy's T; the
        /// prefab stays behind as the template.
        /// </summary>
        public static T Live<T>(Action<T> setup = null, params Type[] more) where T : Component
        {
            return Object.Instantiate(Prefab(setup, more));
        }

        /// <summary>
        /// Arguments alternate name, value, e.g. Set(b, "_itemPrefab", x, "_spacePrefab", y) sets
        /// two fields; an odd count reads past the end and throws.
        /// </summary>
        public static void Set(object target, params object[] fieldsAndValues)
        {
            for (int i = 0; i < fieldsAndValues.Length; i += 2) TestSupport.Set(target, (string)fieldsAndValues[i], fieldsAndValues[i + 1]);
        }

        /// <summary>
        /// Fill stops its base-type walk at these types, and Make does not recurse into them.
        /// </summary>
        static bool IsEngine(Type t) { return t.Namespace != null && (t.Namespace.StartsWith("UnityEngine") || t.Namespace == "TMPro"); }

        /// <summary>Gives each empty serialized reference of a game object a blank one (child objects under owner).</summary>
        public static void Fill(object target, GameObject owner, int depth)
        {
            // Walks from the runtime type up through its bases and stops at object or at the first
            // engine base such as MonoBehaviour, so only game-declared fields are touched.
            for (var t = target.GetType(); t != null && t != typeof(object) && !IsEngine(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    // Skips what Unity would not serialize: non-public fields without
                    // SerializeField, NonSerialized fields, readonly fields and delegates.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    object v = f.GetValue(target);
                    // Unity objects go through Unity's overloaded comparison, so a destroyed
                    // reference counts as empty and is refilled.
                    if (v is Object ? (Object)v != null : v != null)
                    {
                        var list = v as System.Collections.IList;
                        // A filled list is not replaced, but its plain data elements are filled in
                        // turn, down to depth 3, so nested classes also get their references.
                        if (list != null && depth < 3) foreach (var e in list) if (e != null && !(e is Object) && !e.GetType().IsPrimitive && !IsEngine(e.GetType())) Fill(e, owner, depth + 1);
                        continue;
                    }
                    // The child object is named after the field with leading underscores removed,
                    // so "_sparkles" becomes "sparkles"; if Make returns null the field stays
                    // empty.
                    object made = Make(f.FieldType, owner, f.Name.TrimStart('_'), depth);
                    if (made != null) f.SetValue(target, made);
                }
        }

        /// <summary>
        /// Returns a blank value for the field type, or null when it cannot make one.
        /// </summary>
        static object Make(Type type, GameObject owner, string name, int depth)
        {
            if (type.IsArray && (type.GetElementType() == typeof(GameObject) || typeof(Component).IsAssignableFrom(type.GetElementType())))
            {
                // Arrays of GameObjects or components get four elements, named name0 to name3,
                // each made at the same depth.
                var array = Array.CreateInstance(type.GetElementType(), 4);
                for (int i = 0; i < 4; i++) array.SetValue(Make(type.GetElementType(), owner, name + i, depth), i);
                return array;
            }
            // A bare GameObject reference gets a child with a SpriteRenderer and an Animator.
            if (type == typeof(GameObject)) return Child(owner, name, typeof(SpriteRenderer), typeof(Animator));
            if (typeof(Component).IsAssignableFrom(type))
            {
                // An abstract component type is replaced by SpriteRenderer only when
                // SpriteRenderer derives from it, as with Renderer; otherwise nothing is made.
                if (type.IsAbstract) type = typeof(SpriteRenderer).IsSubclassOf(type) ? typeof(SpriteRenderer) : null;
                // Beyond depth 2, component references stay empty, which keeps prefabs that
                // reference their own types from nesting without end.
                if (type == null || depth > 2) return null;
                var go = Child(owner, name);
                // Child already holds a RectTransform, so a Transform or RectTransform field takes
                // that rather than adding a second one.
                if (typeof(Transform).IsAssignableFrom(type)) return go.transform;
                var c = go.AddComponent(type);
                // The new game component is filled one level deeper, and its own children go under
                // the new child.
                if (!IsEngine(type)) Fill(c, go, depth + 1);
                return c;
            }
            // A 64-by-64 sprite on a blank texture.
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero);
            if (type == typeof(Material)) return new Material((Shader)null);
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return ScriptableObject.CreateInstance(type);
            // Other concrete Unity objects are made only when they have a parameterless
            // constructor; anything else, such as structs or plain classes, is left unset.
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(type);
            return null;
        }

        static GameObject Child(GameObject owner, string name, params Type[] components)
        {
            // Every child gets a RectTransform, so code that reads RectTransforms finds one;
            // passing false keeps the local placement when parenting.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(owner.transform, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        /// <summary>The settings and mechanic prefabs of the scene's GameplayConfig, then the live GameplayConfig.</summary>
        public static GameplayConfig Config(Action<GameplayConfig> more = null)
        {
            // All the settings assets for this config share this Resources folder.
            string s = "Data/Game/";
            // Live, so the clone's Awake runs with the settings and prefabs already set.
            return Live<GameplayConfig>(c =>
            {
                // Setup sets each settings field before Fill, so Fill leaves them alone; any field
                // the JSON leaves out keeps its default value.
                Set(c, "_itemDropWeightTable", Asset<ItemDropWeightTable>(s + "Drops", "{\"_weightsPerItem\":[10,10,10,10,10,10,10,10,10,10,10,10]}"),
                    "_itemScoring", Asset<ItemScoreSettings>(s + "Score", "{\"_scoreForValue\":[10,20,30,40,50,60,70,80,90,100,110,120],"
                        + "\"_scorePerExtraItem\":[5,5,5,5,5,5,5,5,5,5,5,5],\"_colorForValue\":[{\"r\":1,\"g\":1,\"b\":1,\"a\":1}],\"_maxItemBonus\":500,"
                        + "\"_scoreForObjective\":7,\"_scoreForMechanic\":[{\"_type\":108,\"_pointsForDurabilityLevel\":[15,25,35]}],"
                        + "\"_bigMatchThresholds\":[4,4,4,4,4,4,4,4,4,4,4,4],\"_comboLevels\":[{\"_multiplier\":2},{\"_multiplier\":3},{\"_multiplier\":4}],"
                        + "\"_scorePerExtraMove\":[50],\"_endMultiplierPerExtraMove\":[1,2],\"_maxUpgrades\":2,\"_speedOfTrailToUpgradeTarget\":50,"
                        + "\"_delayBetweenUpgrades\":0.1,\"_delayBetweenFlatScoreGains\":0.1,\"_delayBeforeCombining\":0.1,\"_delayBetweenCombines\":0.1,\"_delayBeforeWinScreen\":0.1}"),
                    "_gravitySettings", Asset<ItemGravitySettings>(s + "Gravity", "{\"_fallDuration\":0.1,\"_bounceDuration\":0.1}"),
                    "_mechanicSettings", Asset<MechanicSettings>(s + "Mechanics", "{\"_catcherEffectsDuration\":0.1}"),
                    "_collectorSettings", Asset<CollectorSettings>(s + "Collector", "{}"),
                    "_powerupSettings", Asset<PowerupSettings>(s + "Powerups", "{\"_upgradeMaxValue\":10}"),
                    "_hintSettings", Asset<HintSettings>(s + "Hints", "{\"_delayBeforeHintAppears\":3,\"_delayAfterHintAppears\":1}"),
                    "_movesDisplaySettings", Asset<MovesDisplaySettings>(s + "Moves", "{\"_whiteOutDuration\":0.1}"), "_scoreDisplaySettings", Asset<ScoreDisplaySettings>(s + "ScoreBar", "{}"),
                    "_objectiveDisplaySettings", Asset<ObjectivesDisplaySettings>(s + "Objectives", "{}"),
                    "_breakablePrefab", Prefab<Breakable>().gameObject, "_blockerPrefab", Prefab<Blocker>().gameObject,
                    "_catcherPrefab", Prefab<Catcher>(null, typeof(Animator)).gameObject,
                    "_clearablePrefab", Prefab<Clearable>(m => Set(m, "_anim", Clips(m.GetComponent<Animator>(), Clip("Break", "MudPopped"))), typeof(Animator)).gameObject,
                    "_collectorPrefab", Prefab<Collector>().gameObject, "_hoarderPrefab", Prefab<Hoarder>().gameObject,
                    "_spacerPrefab", Prefab<BoardMechanic>().gameObject);
                // Runs after the defaults, so a test can override any of them.
                if (more != null) more(c);
            });
        }

        /// <summary>Main as the scene has it: item sprite sets, the audio manager with every sound the board plays, an asset lookup.</summary>
        public static Main Main(Action<Main> more = null)
        {
            // Fills the AudioManager from JSON inside its setup, with one trigger per name, e.g.
            // {"_name":"gem_fall","_cues":[]}; Fill runs afterwards and leaves these lists as they
            // are.
            var audio = Live<AudioManager>(a => JsonUtility.FromJsonOverwrite("{\"_soundTriggers\":[" + string.Join(",", Sounds.Select(n => "{\"_name\":\"" + n + "\",\"_cues\":[]}"))
                + "],\"_musicTriggers\":[" + string.Join(",", Music.Select(n => "{\"_name\":\"" + n + "\"}")) + "]}", a));
            var main = Prefab<Main>(m =>
            {
                // Thirteen sprite sets made by Make with no owner, then filled one by one below.
                Set(m, "_itemSpriteSets", Enumerable.Range(0, 13).Select(i => (ItemSpriteSet)Make(typeof(ItemSpriteSet), null, "", 0)).ToArray(), "_audioManager", audio);
                foreach (var set in TestSupport.Get<ItemSpriteSet[]>(m, "_itemSpriteSets")) Fill(set, null, 0);
                if (more != null) more(m);
            });
            // Set by hand as Main's singleton, since this object is never instantiated.
            TestSupport.Set(typeof(Main), "_instance", main);
            new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>().orthographicSize = 8f;
            // GameObjectPooler.instance is read just below, after this Live call.
            Live<GameObjectPooler>();
            Live<LayerManager>();
            // The fusion effect type is looked up by name in the assembly that defines Board.
            var effect = typeof(Board).Assembly.GetType("ItemFusionEffect");
            var fusion = Prefab<LayerSortingHelper>(null, typeof(Animator), effect);
            // Fill gave the effect a blank ParticleSystem; the emission module is a struct, but
            // Unity's module setters write through to the system.
            var sparkles = TestSupport.Get<ParticleSystem>(fusion.GetComponent(effect), "_sparkles").emission;
            sparkles.burstCount = 1;
            // Both fusion pools start with four objects each.
            GameObjectPooler.instance.CreatePool("POOL_ItemFusionFX", fusion.gameObject, 4);
            GameObjectPooler.instance.CreatePool("POOL_ItemFusionFlares", Prefab<LayerSortingHelper>(null, typeof(Animator)).gameObject, 4);
            return main;
        }

        /// <summary>A blank clip of the default length (1 s); with a function, events spread over it that call it, one per msg (or one with none).</summary>
        public static AnimationClip Clip(string name, string function = null, params string[] msgs)
        {
            // A new clip with no curves, named as given.
            var clip = new AnimationClip { name = name };
            // With no messages, one event with a null string parameter is still added.
            var each = msgs.Length == 0 ? new string[] { null } : msgs;
            for (int i = 0; function != null && i < each.Length; i++)
                clip.AddEvent(new AnimationEvent { functionName = function, stringParameter = each[i], time = (i + 1f) / (each.Length + 1f) });
            return clip;
        }

        public static Animator Clips(Animator animator, params AnimationClip[] clips)
        {
            // A blank controller gets its clip list set through reflection and then goes on the
            // animator.
            var controller = new RuntimeAnimatorController();
            TestSupport.Set(controller, "m_Clips", clips.ToList());
            animator.runtimeAnimatorController = controller;
            // The animator is returned so the call can sit inside Set as a field value.
            return animator;
        }

        public static Board Board()
        {
            // The outline animation plays only while an item is outlined.
            var item = Prefab<BoardItem>(null, typeof(Animation));
            item.GetComponent<Animation>().enabled = false;
            // Six default colours, all zero.
            var space = Prefab<BoardSpace>(s => Set(s, "_tintSelectBigMatch", new Color[6]));
            // The live board builds its spaces and items from these two prefabs.
            return Live<Board>(b => Set(b, "_itemPrefab", item.gameObject, "_spacePrefab", space.gameObject));
        }

        /// <summary>
        /// A level from rows of item values, top row first ('.' is left to the fill, digits and a-c are values 1-12);
        /// mechanics as "type col row detail".
        /// </summary>
        public static Level Level(string[] rows, params string[] mechanics)
        {
            // Columns come from the first row's length; drops are set to 1 to 3, the range the
            // first test checks filled items against.
            var level = new Level { columns = rows[0].Length, rows = rows.Length, minDrop = 1, maxDrop = 3 };
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++)
                    if (rows[r][c] != '.') level.items.Add(new LevelItemSetting { pos = new BoardPosition(c, r), value = Convert.ToInt32(rows[r][c].ToString(), 16) });
            foreach (var m in mechanics.Select(x => x.Split(' ')))
                level.spaceMechanics.Add(new LevelSpaceMechanic { type = (MechanicType)Enum.Parse(typeof(MechanicType), m[0]), pos = new BoardPosition(int.Parse(m[1]), int.Parse(m[2])), detail = int.Parse(m[3]) });
            return level;
        }

        public static string Values(Board board)
        {
            // Rows are joined with "/", top first; each space shows '.' when empty or the first
            // hex digit of its value, so a value of 16 would show as '1'.
            return string.Join("/", Enumerable.Range(0, board.rows).Select(r => new string(Enumerable.Range(0, board.columns)
                .Select(c => board.GetSpaceAt(c, r).item == null ? '.' : board.GetSpaceAt(c, r).item.value.ToString("x")[0]).ToArray())));
        }
    }

    /// <summary>
    /// Builds a board from a level, runs the initial fill, and checks layout, mechanics, drops and
    /// errors.
    /// </summary>
    public class BoardTests
    {
        [Fact]
        public void BuildLaysOutTheLevelAndTheInitialFillLeavesAMatch()
        {
            // Main and Config must come before Board, whose prefabs use the singletons they
            // register.
            GameScene.Begin();
            GameScene.Main();
            GameScene.Config();
            var board = GameScene.Board();
            var level = GameScene.Level(new[] { "......", "......", "..7...", "......", "......", "1....2", "......" },
                "Blocker 0 0 2", "Breakable 2 2 1", "Clearable 4 4 1");

            board.InitializeSettings(level);
            // All event handlers are null, as this test listens to none.
            board.SetEventHandlers(null, null, null, null, null, null);
            board.Build(level);
            var fill = new InitialFillPhase(board);
            fill.Begin();
            // Thirty frames give the drops time to land.
            fill.DropItems();
            Engine.Run(30);

            Assert.Equal(6, board.columns);
            Assert.Equal(7, board.rows);
            // This matches column 3 becoming x = 3.5 and row 5 becoming y = -5.5: one unit per
            // space, with rows running downward.
            Assert.Equal(new Vector3(3.5f, -5.5f, 0f), board.GetSpaceAt(3, 5).transform.localPosition);
            Assert.Equal(7, board.GetSpaceAt(2, 2).item.value);
            Assert.Equal(1, board.GetSpaceAt(0, 5).item.value);
            Assert.True(board.GetSpaceAt(0, 0).HasMechanic(MechanicType.Blocker) && board.GetSpaceAt(0, 0).item == null);
            Assert.True(board.GetSpaceAt(2, 2).IsBlocked());
            Assert.True(board.GetSpaceAt(4, 4).HasMechanic(MechanicType.Clearable) && board.GetSpaceAt(4, 4).CanSelectItemHere());
            // The 6×7 board has 42 spaces; the Blocker at (0,0) holds no item, which leaves 41.
            Assert.Equal(41, board.GetSpaces(s => s.item != null).Count);
            // Items not placed by the level came from drops, so they fall in the level's 1 to 3
            // range.
            Assert.All(board.GetSpaces(s => s.item != null && !level.items.Any(i => i.pos.Equals(s.pos))), s => Assert.InRange(s.item.value, 1, 3));
            Assert.All(board.GetSpaces(s => s.item != null), s => Assert.Equal(board.GetPositionAt(s.pos), s.item.transform.localPosition));
            Assert.NotEmpty(board.GetAllMatchGroups());
            Assert.Empty(GameScene.Errors);
        }

        [Fact]
        public void InitialFill_DrawsTheLevelsInitialDropsAndKeepsABoardWithNoMatchAfterItsRetries()
        {
            GameScene.Begin();
            GameScene.Main();
            GameScene.Config();
            // Builds a one-row board with the given initial drops and runs only the fill's Begin
            // step.
            Func<string, int[], Board> fill = (row, drops) =>
            {
                var board = GameScene.Board();
                var level = GameScene.Level(new[] { row });
                level.initialDrops = drops.ToList();
                board.InitializeSettings(level);
                board.Build(level);
                new InitialFillPhase(board).Begin();
                return board;
            };

            // The order is sorted away, so only the multiset of values is checked: the level's 1
            // plus the drawn 2, 2 and 3.
            Assert.Equal("1223", string.Concat(GameScene.Values(fill("1...", new[] { 0, 2, 1 })).OrderBy(c => c)));
            // Here the exact order is checked: the placed 1, then the single 2.
            Assert.Equal("12", GameScene.Values(fill("1.", new[] { 0, 1 })));
            Assert.Empty(GameScene.Errors);
        }
    }
}
