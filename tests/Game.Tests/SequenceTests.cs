using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SoltaVex.Hatched.Features.Sequences;
using SoltaVex.Hatched.Features.Sequences.Actions;
using SoltaVex.Services.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.GameScene;

namespace Game.Tests
{
    /// <summary>
    /// The game as Main runs it, for the screens that load the "Game" scene: a live Main (not enabled, so it starts no
    /// launch) with its loading screen, the content of a core campaign (world w1 holds the level and an egg level; the
    /// editor campaign holds w1 too), progress, and the Main scene's singletons. The Game scene's objects (the board,
    /// the HUD and the GameController) are made when the scene loads, in that scene, as Unity loads them from the scene file.
    /// </summary>
    internal sealed class GameScreen : IDisposable
    {
        public readonly Level level;
        public GameController gc;
        readonly ContentManifest _local = new ContentManifest();
        readonly UnityAction<Scene, LoadSceneMode> _onLoaded;

        public GameState state { get { return TestSupport.Get<GameState>(gc, "_state"); } }

        /// <summary>The level (see GameScene.Level) with a move limit of 10 and a "make one of value make" objective.</summary>
        public GameScreen(string[] rows, string ftueSequence = "", int make = 5)
        {
            Begin();
            string data = Application.persistentDataPath;
            var level = GameScene.Level(rows);
            level.ftueSequence = ftueSequence;
            level.difficulties = new List<LevelDifficultySetting> { new LevelDifficultySetting { limit = 10, score = 50 }, new LevelDifficultySetting { score = 100 }, new LevelDifficultySetting { score = 1000 } };
            level.objectives.Add(new LevelObjective { spaceType = MechanicType.MakeItem, detail = make, amount = 1 });
            Content(data, "campaigns/core.json", "{\"_name\":\"core\",\"_worldIdentifiers\":[\"w1\"]}");
            Content(data, "campaigns/editor.json", "{\"_worldIdentifiers\":[\"w1\"]}");
            Content(data, "campaigns/special.json", "{\"_worldIdentifiers\":[\"intro\"]}");
            foreach (var w in new[] { "w1", "intro" })
                Content(data, "worlds/" + w + ".json", "{\"_levelIdentifiers\":[\"" + w + "l\"],\"_eggLevelInfo\":{\"_levelIdentifier\":\"" + w + "egg\"},\"_bundleName\":\"" + w + "\"}");
            Content(data, "levels/w1l.json", JsonUtility.ToJson(level));
            Content(data, "levels/w1egg.json", "{}");
            Content(data, "settings/economy.json", "{\"_livesCap\":5,\"_livesRegenRate\":60}");
            Content(data, "settings/ftue.json", "{\"_movesThreshold\":-1}");
            Content(data, "settings/hooks.json", "{}");
            string bundle = Path.Combine(data, "content", "bundles", "w1");
            Directory.CreateDirectory(bundle);
            File.WriteAllText(Path.Combine(bundle, "WorldBundle.json"), "{\"$type\":\"WorldBundle\"}");
            _local.UpdateBundle("w1", bundle, 1);
            ContentManager.instance.WriteContentManifest(ContentManifestType.Local, _local);
            var settings = ScriptableObject.CreateInstance<GameSettings>();
            Set(settings, "_economySettingsContentPath", "settings/economy.json", "_ftueSettingsContentPath", "settings/ftue.json");
            TestSupport.Set(typeof(GameSettings), "_mainCache", settings);
            Asset<UISettings>("Data/Common/Settings/UISettings", "{}");

            // Every text a key that reads as itself, e.g. "nMovesRemainingPlural {0}".
            Func<Type, string> keys = t => "{" + string.Join(",", t.GetFields().Where(f => f.FieldType == typeof(LocalizableString)).Select(f => "\"" + f.Name + "\":{\"_key\":\"" + f.Name + " {0}\"}")) + "}";
            var texts = new Main.LocalizationSettings();
            Set(texts, "_gameLocalizationSettings", Asset<GameLocalizationSettings>("Data/Text/Game", keys(typeof(GameLocalizationSettings))),
                "_systemLocalizationSettings", Asset<SystemLocalizationSettings>("Data/Text/System", keys(typeof(SystemLocalizationSettings))));
            var prefab = GameScene.Main(m =>
            {
                Set(m, "_localizationSettings", texts, "_assetLookup", Lookup(),
                    "_storeSettings", Asset<StoreSettings>("Data/Store", "{\"_purchaseHooksDataContentPath\":\"settings/hooks.json\"}"), "_minLoadTime", 0.1f);
                m.enabled = false;
            });
            var loading = TestSupport.Get<LoadingDisplay>(prefab, "_loadingDisplay");
            string colors = "[" + string.Join(",", Enumerable.Repeat("{}", 11)) + "]";
            JsonUtility.FromJsonOverwrite("{\"_bgPerItem\":" + colors + ",\"_progressBarPerItem\":" + colors + "}", loading);
            loading.gameObject.AddComponent<LayerSortingHelper>();
            var music = TestSupport.Get<IList>(prefab.audioManager, "_musicTriggers");
            music.Add(JsonUtility.FromJson("{\"_name\":\"Loading\"}", music.GetType().GetGenericArguments()[0]));
            Fill(music[music.Count - 1], prefab.audioManager.gameObject, 1);
            TestSupport.Set(typeof(Main), "_instance", Object.Instantiate(prefab));
            PlayerProgress.instance.Initialize();
            Inventory.instance.Initialize();
            PersistentStore.instance.Initialize(new LocalPersistenceService(Path.Combine(data, "save.dat")));
            PersistentStore.instance.RegisterObject("progress", PlayerProgress.instance);
            PersistentStore.instance.RegisterObject("inventory", Inventory.instance);
            Config(c => Set(c, "_bigMatchTrailPrefab", Trail(), "_objectiveCompletePrefab", Trail(), "_newGemTrailPrefab", Trail(),
                "_introGoalSettings", Asset<IntroGoalSettings>("Data/Game/IntroGoal", "{\"_settings\":[{\"_type\":401,\"_text\":{\"_key\":\"Make {0} of {1}\"}}],\"_secondsBeforeAutoClose\":0.5}")));
            Set(GameplayConfig.instance.itemScoring, "_upgradeParticleBurstPrefab", Prefab<ParticleSystem>().gameObject, "_particleTrailToUpgradeTargetPrefab", Prefab<Animator>().gameObject);
            Set(GameplayConfig.instance.powerupSettings, "_takeoffEffectsPrefab", Prefab<Animator>().gameObject, "_destroyTileBurnPrefab", Prefab<AnimEventHandler>(null, typeof(Animator)).gameObject);
            Live<MentorManager>();
            Live<DialogManager>(d => Set(d, "_modalBlockerCanvas", Prefab<LayerSortingHelper>(null, typeof(Canvas)).GetComponent<Canvas>(), "_dialogTypes", Entries(typeof(DialogManager), "DialogLookupEntry",
                new object[] { "name", "PlotPointTemplateDisplay", "prefab", Prefab<LayerSortingHelper>().gameObject },
                new object[] { "name", "tapper", "isModal", true, "prefab", Prefab<SequenceTapper>(null, typeof(LayerSortingHelper)).gameObject })));
            this.level = World.firstWorld.levels[0];
            _onLoaded = (scene, mode) => { if (scene.name == "Game") GameSceneObjects(scene); };
            SceneManager.sceneLoaded += _onLoaded;
        }

        public void Dispose() { SceneManager.sceneLoaded -= _onLoaded; }

        void Content(string data, string relativePath, string json)
        {
            string path = Path.Combine(data, "content", "data", relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
            _local.AddRawGameData(relativePath, path, 1);
        }

        // What the Game scene holds; made in that scene, so unloading it destroys them.
        void GameSceneObjects(Scene scene)
        {
            var before = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(scene);
            var board = Board();
            gc = Live<GameController>(g =>
            {
                var hud = g.gameObject;
                var mappings = new[] { GameHUDElement.BillyBody, GameHUDElement.BillyFace, GameHUDElement.PowerupDragons, GameHUDElement.PowerupHighlights, GameHUDElement.PowerupButtons }
                    .Select(k => new GameController.GameHUDMapping(k)).ToList();
                var powerups = new GameObject("Powerups", typeof(RectTransform));
                powerups.transform.SetParent(hud.transform, false);
                foreach (var type in new[] { PowerupType.Destroy, PowerupType.Swap, PowerupType.Upgrade })
                {
                    Add<PowerupDisplay>(powerups, p => Set(p, "_type", type));
                    mappings[3].values.Add(Add<LayerSortingHelper>(hud));
                    mappings[4].values.Add(Add<LayerSortingHelper>(hud));
                }
                var legend = Add<GemLegend>(hud);
                for (int i = 0; i < 12; i++) legend.gems.Add(Add<UnityEngine.UI.Image>(legend.gameObject));
                var mud = Prefab<ParticleSystem>().gameObject;
                Set(g, "_board", board, "_hudMappings", mappings, "_powerupContainer", powerups, "_gemLegend", legend, "_objectiveDisplayPrefab", Prefab<ObjectiveDisplay>().gameObject,
                    "_mudParticles1Prefab", mud, "_mudParticles2Prefab", mud, "_mudParticles3Prefab", mud);
            });
            SceneManager.SetActiveScene(before);
        }

        public void Run(Func<bool> until, int frames = 3000)
        {
            Assert.True(Engine.RunUntil(until, frames), "gave up waiting; state " + (gc == null ? "-" : state.ToString()) + "\n" + string.Join("\n", Errors));
        }

        static T Add<T>(GameObject parent, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            var c = go.AddComponent<T>();
            setup?.Invoke(c);
            Fill(c, go, 1);
            return c;
        }

        static IList Entries(Type owner, string nested, params object[][] entries)
        {
            var type = owner.GetNestedType(nested, BindingFlags.NonPublic);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (var values in entries)
            {
                var e = Activator.CreateInstance(type, true);
                Set(e, values);
                list.Add(e);
            }
            return list;
        }

        /// <summary>The roost dragon the HUD's combo display shows (body, face, effects) and the power-up dragons.</summary>
        static AssetLookup Lookup()
        {
            var lookup = ScriptableObject.CreateInstance<AssetLookup>();
            var body = Prefab<RoostDragon>(r => Set(r, "_anim", r.GetComponent<Animator>()), typeof(Animator), typeof(AnimationReskin), typeof(AnimatorOffset), typeof(LayerSortingHelper));
            var face = Prefab<AnimEventHandler>(f => new GameObject("BarfMarker").transform.SetParent(f.transform, false), typeof(Animator), typeof(AnimationReskin), typeof(AnimatorOffset), typeof(LayerSortingHelper));
            var entries = new List<object[]> { new object[] { "_lookupID", "RoostDragonBody", "_asset", body.gameObject }, new object[] { "_lookupID", "RoostDragonFace", "_asset", face.gameObject } };
            foreach (var id in new[] { "EggHatch_Rainbow", "RoostDragon_FX", "TakeoffDust", "TakeoffRainbow" })
                entries.Add(new object[] { "_lookupID", id, "_asset", Prefab<Animator>().gameObject });
            foreach (var id in new[] { "DestroyerDragon", "SwapperDragon", "UpgraderDragon" })
                entries.Add(new object[] { "_lookupID", id, "_asset", Prefab<PowerupDragon>(d => Set(d, "_anim", d.GetComponent<Animator>()), typeof(Animator), typeof(AnimEventHandler), typeof(LayerSortingHelper)).gameObject });
            Set(lookup, "_assetEntries", Entries(typeof(AssetLookup), "AssetEntry", entries.ToArray()));
            return lookup;
        }

        static GameObject Trail()
        {
            return Prefab<DynamicEffectCurve>(t => JsonUtility.FromJsonOverwrite("{\"_elements\":[{\"delay\":0}],\"_curveSettings\":[{\"minRangeAngle\":-1,\"duration\":0.1,\"scaleDuration\":false}]}", t)).gameObject;
        }
    }

    public class SequenceTests
    {
        static readonly string[] Rows = { "34343", "43434", "34343", "43434", "11143" };

        /// <summary>An action as the sequence editor makes one (SequenceAction.Create), with its serialized fields.</summary>
        static SequenceAction Action<T>(SequenceData data, params object[] fieldsAndValues) where T : SequenceAction
        {
            var action = SequenceAction.Create(typeof(T), data);
            Set(action, fieldsAndValues);
            return action;
        }

        static SequenceData Sequence(string name, Func<SequenceData, SequenceAction[]> actions)
        {
            var data = ScriptableObject.CreateInstance<SequenceData>();
            data.name = name;
            Set(data, "_actions", actions(data).ToList());
            return data;
        }

        /// <summary>A scene template with one slot: a character root and a speech bubble with its text.</summary>
        static GameObject Template(string slot)
        {
            var template = Prefab<SequenceTemplate>();
            var s = Activator.CreateInstance(typeof(SequenceTemplate.Slot));
            var bubble = new GameObject("Bubble", typeof(RectTransform));
            bubble.transform.SetParent(template.transform, false);
            var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            text.transform.SetParent(bubble.transform, false);
            Set(s, "_name", slot, "_gameObjectRoot", new GameObject("Root", typeof(RectTransform)).transform, "_bubble", bubble, "_text", text.GetComponent<TextMeshProUGUI>());
            TestSupport.Get<Transform>(s, "_gameObjectRoot").SetParent(template.transform, false);
            Set(template, "_slots", new List<SequenceTemplate.Slot> { (SequenceTemplate.Slot)s });
            return template.gameObject;
        }

        [Fact]
        public void GoToGameScreenRunsTheLevelsFtueSequenceAsTheGameControllersDelegateAndItHoldsTheStart()
        {
            using (var game = new GameScreen(Rows, "w1_ftue"))
            {
                var data = Sequence("w1_ftue", d => new[]
                {
                    Action<WaitForGameEvent>(d, "_event", GameDelegationEvent.GameStart, "_shouldInterruptNormalFlow", true),
                    SceneSetup(d, Template("Left"), "Left", "Billy"),
                    Action<Dialogue>(d, "_character", "Billy", "_text", "Hello"),
                    Action<WaitForTap>(d),
                    Action<GoToAction>(d, "_actionIndex", 7),
                    Action<Dialogue>(d, "_character", "Billy", "_text", "Never said"),
                    Action<StartPlayerTurn>(d),
                });
                Set(World.firstWorld.LoadWorldBundle(), "_ftueSequences", new List<SequenceData> { data });

                Main.instance.GoToGameScreen(game.level.levelState);
                var sequence = Object.FindObjectOfType<SequenceController>();
                Assert.True(sequence.running);
                game.Run(() => Object.FindObjectOfType<SequenceTapper>() != null);
                Assert.Same(sequence, game.gc.gameControllerDelegate);
                Assert.Same(game.gc, sequence.gameController);
                Assert.Equal(GameState.Initializing, game.state);       // the game waits for the sequence at its start
                var text = Object.FindObjectOfType<SequenceTemplate>().GetSlot("Left").text;
                Assert.Equal("Hello", text.text);

                var tapper = Object.FindObjectOfType<SequenceTapper>();
                tapper.HandleTap();
                game.Run(() => Object.FindObjectOfType<SequenceTapper>() != null && !ReferenceEquals(Object.FindObjectOfType<SequenceTapper>(), tapper));
                Assert.Equal("", text.text);                            // the line is over; this is the wait for a tap
                Assert.Equal(GameState.Initializing, game.state);
                Object.FindObjectOfType<SequenceTapper>().HandleTap();
                game.Run(() => game.state == GameState.PlayersTurn);
                Engine.Frame();
                Assert.True(sequence == null);                         // ran to its end, past the skipped line
                Assert.True(Object.FindObjectOfType<SequenceTapper>() == null);
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void AGameEventWaitedForWithoutHoldingLetsTheGameGoOnAndAWinWaitedForIsHeld()
        {
            using (var game = new GameScreen(Rows, "w1_ftue", 2))
            {
                var data = Sequence("w1_ftue", d => new[]
                {
                    Action<WaitForGameEvent>(d, "_event", GameDelegationEvent.GameStart),
                    Action<GoToIfAllObjectivesComplete>(d, "_actionIndex", 4),
                    Action<WaitForGameEvent>(d, "_event", GameDelegationEvent.GameWin, "_shouldInterruptNormalFlow", true),
                    Action<WaitForTap>(d),
                });
                Set(World.firstWorld.LoadWorldBundle(), "_ftueSequences", new List<SequenceData> { data });
                Main.instance.GoToGameScreen(game.level.levelState);
                game.Run(() => game.gc != null && game.state == GameState.PlayersTurn);
                var sequence = Object.FindObjectOfType<SequenceController>();
                Engine.Run(5);
                Assert.True(sequence.running);                           // objectives not met: no jump to the tap, it waits for the win
                Assert.True(Object.FindObjectOfType<SequenceTapper>() == null);

                var board = TestSupport.Get<Board>(game.gc, "_board");
                foreach (var col in new[] { 0, 2 })                       // three 1s make the 2 the level asks for
                {
                    var space = board.GetSpaceAt(col, 4);
                    space.OnPointerDown(null);
                    space.OnPointerUp(null);
                    space.OnMouseUpAsButton();
                    Engine.Frame();
                }
                game.Run(() => Object.FindObjectOfType<SequenceTapper>() != null);
                Assert.Equal(GameState.Won, game.state);
                Assert.Equal(0f, game.level.levelState.highScore);        // the win is held: the level is not finished
                Assert.Empty(Errors);
            }
        }

        static SequenceAction SceneSetup(SequenceData d, GameObject template, string slot, string character)
        {
            var setup = SequenceAction.Create(typeof(SceneSetup), d);
            Set(TestSupport.Get<SetTemplate>(setup, "_setTemplate"), "_template", template);
            TestSupport.Get<List<SetUpSlot>>(setup, "_slotSetup").Add((SetUpSlot)Action<SetUpSlot>(d, "_slotName", slot, "_characterName", character,
                "_characterPrefab", Engine.CreatePrefab(character, typeof(RectTransform))));
            return setup;
        }
    }
}
