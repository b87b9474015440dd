/*
 * Drives GameController end to end on a built Game scene and checks what it does. Play writes the
 * content JSON, builds Main, the dialogs, the HUD and the board, and starts a level. It then pumps
 * frames until it is the player's turn. Recorder logs each delegate callback it cares about into
 * an ordered list that the tests compare whole. Play reads the controller's private fields through
 * TestSupport.Get, so score, moves and state are read fresh on every access. A Play must be
 * constructed, then have its level or egg flag adjusted, then be started with Start. Only after
 * that do the tests tap, use powerups and merge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SoltaVex.Services.Localization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.GameScene;

namespace Game.Tests
{
    /// <summary>Sees what GameController hands its delegate; stops the loss flow where a test says so.</summary>
    internal class Recorder : IGameControllerDelegate
    {
        /// <summary>
        /// Names are appended in the order the controller calls the handlers. Tests compare the
        /// whole list, so recording one more handler here would change every expected sequence.
        /// </summary>
        public readonly List<string> seen = new List<string>();
        /// <summary>
        /// Returned as go from both loss handlers. Setting it false after Start keeps the game in
        /// PreLoss, so a test can inspect that state.
        /// </summary>
        public bool continueLoss = true;
        public IGameControllerDelegateInterface gameController { get; set; }
        /// <summary>
        /// Records "egg" but returns go false. The egg test waits only for this entry to appear and
        /// goes no further into the sequence.
        /// </summary>
        public void HandleWillShowEggSequence(out bool go) { seen.Add("egg"); go = false; }
        public void HandleFinishedEggSequence(out bool go) { go = false; }
        public void HandleWillShowDragonTakeoffSequence(out bool go) { go = false; }
        public void HandleFinishedDragonTakeoffSequence(out bool go) { go = false; }
        /// <summary>
        /// go true lets gameplay begin. This entry is always the first the tests expect.
        /// </summary>
        public void HandleWillStartGame(out bool go) { seen.Add("start"); go = true; }
        public void HandleWonGame(out bool go) { seen.Add("won"); go = true; }
        public void HandlePreLostGame(out bool go) { seen.Add("lost"); go = continueLoss; }
        public void HandleNoMatches(out bool go) { seen.Add("nomatches"); go = continueLoss; }
        /// <summary>
        /// Play.Turns counts these entries. Use and Merge wait for that count to rise, so a missing
        /// call here would make them run until their frame limit.
        /// </summary>
        public void HandlePlayerTurnStart() { seen.Add("turn"); }
        public void HandleObjectiveComplete() { seen.Add("objective"); }
    }

    /// <summary>A level played on the Game scene's objects, as Main.GoToGameScreen starts it (content, Main, HUD, board).</summary>
    internal class Play
    {
        public GameController gc;
        public Board board;
        public Level level;
        /// <summary>
        /// Handed to the controller by Start through InitializeDelegate, before Initialize is
        /// called.
        /// </summary>
        public Recorder del = new Recorder();
        /// <summary>
        /// Must be set before Start. It decides which level id holds the serialized level in Scene
        /// and which level Start initializes.
        /// </summary>
        public bool egg;
        /// <summary>
        /// Content store that Scene fills with JSON by path and with bundles by world name.
        /// </summary>
        readonly ContentManifest _local = new ContentManifest();

        /// <summary>
        /// Each access reads the controller's private field again, so a value taken before a merge
        /// does not update afterwards.
        /// </summary>
        public int score { get { return TestSupport.Get<int>(gc, "_score"); } }
        public int movesUsed { get { return TestSupport.Get<int>(gc, "_movesUsed"); } }
        public GameState state { get { return TestSupport.Get<GameState>(gc, "_state"); } }
        public BoardSpace this[int col, int row] { get { return board.GetSpaceAt(col, row); } }
        /// <summary>
        /// The dictionary indexer throws if a type has no display. Controller creates displays only
        /// for Destroy, Swap and Upgrade.
        /// </summary>
        public PowerupDisplay Powerup(PowerupType type) { return TestSupport.Get<Dictionary<PowerupType, PowerupDisplay>>(gc, "_powerupDisplayLookup")[type]; }

        /// <summary>The level (see GameScene.Level) with a move limit and objectives "type detail amount"; Start plays it.</summary>
        public Play(string[] rows, int moves, string[] objectives, params string[] mechanics)
        {
            level = GameScene.Level(rows, mechanics);
            // Three score thresholds of 50, 100 and 1000. Only the first carries the move limit.
            // The win test maps these thresholds to Easy, Medium and Hard stars.
            level.difficulties = new List<LevelDifficultySetting> { new LevelDifficultySetting { limit = moves, score = 50 }, new LevelDifficultySetting { score = 100 }, new LevelDifficultySetting { score = 1000 } };
            // Each string is split on spaces into type, detail and amount. For example, "MakeItem
            // 5 1" becomes spaceType MakeItem, detail 5, amount 1. An unknown type name makes
            // Enum.Parse throw, and fewer than three words makes the indexing throw.
            level.objectives = objectives.Select(o => o.Split(' ')).Select(o => new LevelObjective { spaceType = (MechanicType)Enum.Parse(typeof(MechanicType), o[0]), detail = int.Parse(o[1]), amount = int.Parse(o[2]) }).ToList();
        }

        /// <summary>
        /// The content (core campaign w1, w2 with the level, or with egg the egg level, in w1; the editor campaign w1; the intro),
        /// Main (more sets its prefab further), progress on a local save, the scene's singletons and a DialogManager with the dialogs given.
        /// </summary>
        public Main Scene(Action<Main> more, Func<object[][]> dialogs)
        {
            Begin();
            TestSupport.Content(_local, "campaigns/core.json", "{\"_name\":\"core\",\"_worldIdentifiers\":[\"w1\",\"w2\"]}");
            TestSupport.Content(_local, "campaigns/editor.json", "{\"_worldIdentifiers\":[\"w1\"]}");
            TestSupport.Content(_local, "campaigns/special.json", "{\"_worldIdentifiers\":[\"intro\"]}");
            // Each world lists one level, its world name plus "l", and an egg level, its world
            // name plus "egg". Its bundle has the same name as the world.
            foreach (var w in new[] { "w1", "w2", "intro" })
                TestSupport.Content(_local, "worlds/" + w + ".json", "{\"_levelIdentifiers\":[\"" + w + "l\"],\"_eggLevelInfo\":{\"_levelIdentifier\":\"" + w + "egg\"},\"_bundleName\":\"" + w + "\"}");
            // When egg is set, the level JSON goes to w1egg and w1l gets an empty JSON object.
            // Otherwise it is the other way round.
            TestSupport.Content(_local, "levels/w1l.json", egg ? "{}" : JsonUtility.ToJson(level));
            TestSupport.Content(_local, "levels/w1egg.json", egg ? JsonUtility.ToJson(level) : "{}");
            // The star rewards of 10, 20 and 30 are what the win test adds up: 10 + 20 for Medium,
            // plus 30 at Hard.
            TestSupport.Content(_local, "settings/economy.json", "{\"_livesCap\":5,\"_livesRegenRate\":60,\"_premiumRewardEasyStar\":10,\"_premiumRewardMediumStar\":20,\"_premiumRewardHardStar\":30}");
            TestSupport.Content(_local, "settings/ftue.json", "{\"_movesThreshold\":-1}");
            TestSupport.Content(_local, "settings/hooks.json", "{\"_noMovesPurchase\":{\"_premiumCurrencyCost\":9},\"_destroyerPurchase\":{\"_premiumCurrencyCost\":9},\"_swapperPurchase\":{\"_premiumCurrencyCost\":9},\"_upgraderPurchase\":{\"_premiumCurrencyCost\":9}}");
            // Only w1 and w2 get bundles, and only w2's has a non-zero _powerupDragon.
            foreach (var w in new[] { "w1", "w2" })
                TestSupport.Bundle(_local, w, 1, "{\"$type\":\"WorldBundle\",\"_powerupDragon\":" + (w == "w2" ? 11 : 0) + "}");
            var settings = ScriptableObject.CreateInstance<GameSettings>();
            Set(settings, "_economySettingsContentPath", "settings/economy.json", "_ftueSettingsContentPath", "settings/ftue.json");
            // The instance is written into GameSettings' private static _mainCache field.
            TestSupport.Set(typeof(GameSettings), "_mainCache", settings);
            // Builds one sprite entry per listed mechanic type number, each with four null
            // sprites.
            Asset<UISettings>("Data/Common/Settings/UISettings", "{\"_spaceMechanicSprites\":[" + string.Join(",", new[] { 100, 101, 103, 105, 108, 400 }.Select(t => "{\"_type\":" + t + ",\"_sprites\":[null,null,null,null]}")) + "]}");

            // more runs after the asset lookup, localization and store settings are assigned, so a
            // caller's changes override them.
            var main = GameScene.Main(m =>
            {
                Set(m, "_assetLookup", Lookup(), "_localizationSettings", Localization(),
                    "_storeSettings", Asset<StoreSettings>("Data/Store", "{\"_purchaseHooksDataContentPath\":\"settings/hooks.json\"}"));
                if (more != null) more(m);
            });
            // The launch starts a backend session (offline here: requests time out) under the device's id.
            TestSupport.Set(Main.instance.backendManager, "_currentIdentifier", BackendUserIdentifier.FromPlatform());
            TestSupport.Saves();
            // All three trail prefabs come from Trail, so each flight finishes in 0.1 s. The intro
            // goal closes itself after 0.5 s.
            Config(c => Set(c, "_bigMatchTrailPrefab", Trail(), "_objectiveCompletePrefab", Trail(), "_newGemTrailPrefab", Trail(),
                "_introGoalSettings", Asset<IntroGoalSettings>("Data/Game/IntroGoal", "{\"_settings\":[{\"_type\":401,\"_text\":{\"_key\":\"Make {0} of {1}\"}}],\"_secondsBeforeAutoClose\":0.5}"),
                "_failHintSettings", Asset<FailHintSettings>("Data/Game/FailHints", "{\"_settings\":[{\"_type\":0,\"_hints\":[\"hint\"]}]}")));
            var scoring = GameplayConfig.instance.itemScoring;
            Set(scoring, "_upgradeParticleBurstPrefab", Prefab<ParticleSystem>().gameObject, "_particleTrailToUpgradeTargetPrefab", Prefab<Animator>().gameObject);
            // The burn clip on the destroy prefab sends a "destroy" event through ReceiveEvent.
            Set(GameplayConfig.instance.powerupSettings, "_takeoffEffectsPrefab", Prefab<Animator>().gameObject,
                "_destroyTileBurnPrefab", Prefab<AnimEventHandler>(b => Clips(b.GetComponent<Animator>(), Clip("Burn", "ReceiveEvent", "destroy")), typeof(Animator)).gameObject);
            Live<MentorManager>();
            // dialogs() is invoked here, after Main and the config exist, so the dialog prefabs
            // are created only once the scene singletons are in place.
            Live<DialogManager>(d => Set(d, "_modalBlockerCanvas", Prefab<LayerSortingHelper>(null, typeof(Canvas)).GetComponent<Canvas>(),
                "_dialogTypes", Entries(typeof(DialogManager), "DialogLookupEntry", dialogs())));
            return main;
        }

        /// <summary>Builds the content and the scene, starts the level as Main does and runs it to the first turn; before runs just ahead of Initialize.</summary>
        public Play Start(Action before = null)
        {
            // Four modal dialogs. Each entry is a list of name/value pairs that Entries turns into
            // one private DialogLookupEntry.
            Scene(null, () => new[] { new object[] { "name", "won", "isModal", true, "prefab", Prefab<GameWonDialog>(null, typeof(LayerSortingHelper)).gameObject },
                new object[] { "name", "lost", "isModal", true, "prefab", Prefab<GameLostDialog>(null, typeof(LayerSortingHelper)).gameObject },
                new object[] { "name", "nomoves", "isModal", true, "prefab", Prefab<NoMovesDialog>(null, typeof(LayerSortingHelper)).gameObject },
                new object[] { "name", "pause", "isModal", true, "prefab", Prefab<PauseDialog>(null, typeof(LayerSortingHelper)).gameObject } });
            board = GameScene.Board();
            // The no-match dialog object starts inactive, and the hatch prefab's dragon marker is
            // turned off before the background takes the prefab.
            gc = Controller(board, g =>
            {
                var noMatch = Add<CanvasGroup>(g.gameObject).gameObject;
                noMatch.SetActive(false);
                var hatch = Prefab<EggHatchSequence>();
                TestSupport.Get<GameObject>(hatch, "_dragonMarker").SetActive(false);
                Set(g, "_background", Add<GameBackground>(g.gameObject, b => Set(b, "_eggHatchSequencePrefab", hatch.gameObject)), "_noMatchDialog", noMatch);
            });
            // The delegate is set before Initialize and StartGameplay, so the recorder sees
            // "start".
            gc.InitializeDelegate(del);
            if (before != null) before();
            // Uses the first world's egg level or its first level, matching where Scene stored the
            // serialized level.
            gc.Initialize(PlayerProgress.instance.GetLevelState((egg ? World.firstWorld.eggLevelInfo.level : World.firstWorld.levels[0]).levelReference));
            gc.StartGameplay();
            // Waits, for up to 3000 frames, for the controller to reach PlayersTurn. On timeout
            // the assert fails.
            Run(() => state == GameState.PlayersTurn);
            return this;
        }

        /// <summary>The GameController on its HUD (power-up buttons and dragons, gem legend, objectives, mud effects) playing on board; more sets the rest.</summary>
        public static GameController Controller(Board board, Action<GameController> more = null)
        {
            // The HUD mappings keep the order of the element list. Indices 3 and 4 are
            // PowerupHighlights and PowerupButtons, and each powerup type adds one entry to both
            // lists. The highlights, the buttons and the PowerupDisplay children therefore share
            // the order Destroy, Swap, Upgrade.
            return Live<GameController>(g =>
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
                // The gem legend gets twelve images.
                for (int i = 0; i < 12; i++) legend.gems.Add(Add<Image>(legend.gameObject));
                // One particle prefab object serves all three mud fields.
                var mud = Prefab<ParticleSystem>().gameObject;
                Set(g, "_board", board, "_hudMappings", mappings, "_powerupContainer", powerups, "_gemLegend", legend, "_objectiveDisplayPrefab", Prefab<ObjectiveDisplay>().gameObject,
                    "_mudParticles1Prefab", mud, "_mudParticles2Prefab", mud, "_mudParticles3Prefab", mud);
                if (more != null) more(g);
            });
        }

        /// <summary>
        /// Creates a child under parent with a RectTransform. setup runs before Fill, so fields it
        /// sets are already in place when Fill runs.
        /// </summary>
        static T Add<T>(GameObject parent, Action<T> setup = null) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            var c = go.AddComponent<T>();
            setup?.Invoke(c);
            Fill(c, go, 1);
            return c;
        }

        /// <summary>Entries of a private serializable list type (name/value pairs per entry).</summary>
        static IList Entries(Type owner, string nested, params object[][] entries)
        {
            // Looks up the non-public nested type by name. Each row of name/value pairs becomes
            // one instance of it, and the instances are collected into a list of that type.
            var type = owner.GetNestedType(nested, BindingFlags.NonPublic);
            return WorldStage.ListOf(type, entries.Select(e => WorldStage.Make(type, e)).ToArray());
        }

        internal static AssetLookup Lookup()
        {
            // The dragons' clips send the events that do the work: the swap out and in during a flyby, the upgrade on landing.
            Func<GameObject> dragon = () => Prefab<PowerupDragon>(d => Set(d, "_anim", Clips(d.GetComponent<Animator>(), Clip("Takeoff"),
                Clip("Flyby", "ReceiveEvent", "swap_out", "swap_in"), Clip("Flyby2", "ReceiveEvent", "swap_out", "swap_in"), Clip("Land", "ReceiveEvent", "upgrade"))),
                typeof(Animator), typeof(AnimEventHandler), typeof(LayerSortingHelper)).gameObject;
            var body = Prefab<RoostDragon>(r => Set(r, "_anim", r.GetComponent<Animator>()), typeof(Animator), typeof(AnimationReskin), typeof(AnimatorOffset), typeof(LayerSortingHelper));
            // The face prefab gets an empty child named BarfMarker.
            var face = Prefab<AnimEventHandler>(f => new GameObject("BarfMarker").transform.SetParent(f.transform, false), typeof(Animator), typeof(AnimationReskin), typeof(AnimatorOffset), typeof(LayerSortingHelper));
            Func<GameObject> fx = () => Prefab<Animator>().gameObject;
            // Arguments alternate between key and prefab.
            return WorldStage.Lookup("DestroyerDragon", dragon(), "SwapperDragon", dragon(), "UpgraderDragon", dragon(), "RoostDragonBody", body.gameObject, "RoostDragonFace", face.gameObject,
                "EggHatch_Rainbow", fx(), "RoostDragon_FX", fx(), "TakeoffDust", fx(), "TakeoffRainbow", fx());
        }

        /// <summary>Every text a key that reads as itself, e.g. "nMovesRemainingPlural {0}".</summary>
        static Main.LocalizationSettings Localization()
        {
            // For each public LocalizableString field, writes an entry whose key is the field name
            // plus " {0}". For example, a field f becomes "f":{"_key":"f {0}"}.
            Func<Type, string> keys = t => "{" + string.Join(",", t.GetFields().Where(f => f.FieldType == typeof(LocalizableString)).Select(f => "\"" + f.Name + "\":{\"_key\":\"" + f.Name + " {0}\"}")) + "}";
            var settings = new Main.LocalizationSettings();
            Set(settings, "_gameLocalizationSettings", Asset<GameLocalizationSettings>("Data/Text/Game", keys(typeof(GameLocalizationSettings))),
                "_systemLocalizationSettings", Asset<SystemLocalizationSettings>("Data/Text/System", keys(typeof(SystemLocalizationSettings))));
            return settings;
        }

        /// <summary>A trail (DynamicEffectCurve) with one element flying a straight line in 0.1 s.</summary>
        internal static GameObject Trail()
        {
            // The one element starts without delay, and its curve runs for 0.1 s without duration
            // scaling.
            return Prefab<DynamicEffectCurve>(t => JsonUtility.FromJsonOverwrite("{\"_elements\":[{\"delay\":0}],\"_curveSettings\":[{\"minRangeAngle\":-1,\"duration\":0.1,\"scaleDuration\":false}]}", t)).gameObject;
        }

        public void Run(Func<bool> until, int frames = 3000)
        {
            // On failure, the message names the current state, or "-" before a controller exists,
            // followed by every logged error.
            Assert.True(Engine.RunUntil(until, frames), "gave up waiting; state " + (gc == null ? "-" : state.ToString()) + "\n" + string.Join("\n", Errors));
        }

        /// <summary>A player's press, release and tap on a space.</summary>
        public void Tap(int col, int row)
        {
            var space = this[col, row];
            // Press, release and the as-button release run in order. One frame then lets the
            // controller react to them.
            space.OnPointerDown(null);
            space.OnPointerUp(null);
            space.OnMouseUpAsButton();
            Engine.Frame();
        }

        /// <summary>Selects a powerup as its button does, taps its target(s) and runs the board until the next turn (unless refused).</summary>
        public void Use(PowerupType type, params int[] colRows)
        {
            int turns = Turns;
            // Taps the button only when the powerup is not already selected, so a powerup left
            // selected after a refusal is not tapped again.
            if (!Powerup(type).isSelected) Powerup(type).OnTap();
            // colRows holds column/row pairs. An odd count makes the last pair read past the end
            // of the array.
            for (int i = 0; i < colRows.Length; i += 2) Tap(colRows[i], colRows[i + 1]);
            // Returns once a turn has started, or once the controller has cleared _isUsingPowerup.
            // The second condition is how a refused target lets the call finish without a new
            // turn.
            Run(() => Turns > turns || !TestSupport.Get<bool>(gc, "_isUsingPowerup"));
        }

        /// <summary>
        /// Counts the "turn" entries in the recorder's log.
        /// </summary>
        public int Turns { get { return del.seen.Count(s => s == "turn"); } }

        /// <summary>Taps a group, then its member (col, row) to merge into, and runs the board until the next turn.</summary>
        public void Merge(int col, int row, int fromCol, int fromRow)
        {
            int turns = Turns;
            // The first tap selects the group containing (fromCol, fromRow). The second tap, on a
            // member of that group, merges into it.
            Tap(fromCol, fromRow);
            Tap(col, row);
            // Stops at PreLoss or any later state, because a merge that ends the level may start
            // no new turn. This relies on GameState's declared order.
            Run(() => Turns > turns || state >= GameState.PreLoss);
        }
    }

    public class GameControllerTests
    {
        [Fact]
        public void Turn_TapSelectsAGroup_SecondTapMergesScoresDropsRefillsAndTakesAMove()
        {
            var game = new Play(new[] { "34343", "43434", "34343", "43434", "11143" }, 10, new[] { "MakeItem 5 1" }).Start();
            // Values shows rows top to bottom. Each row string is indexed by column, so game[4, 4]
            // is the last character of the last row.
            Assert.Equal("34343/43434/34343/43434/11143", Values(game.board));
            Assert.Equal(new[] { "start", "turn" }, game.del.seen);
            var lone = game[4, 4].item;

            // The 3 at (4, 4) has only 4s next to it. Two taps on it leave the state and the item
            // unchanged.
            game.Tap(4, 4);
            game.Tap(4, 4);
            Assert.Equal(GameState.PlayersTurn, game.state);
            Assert.Same(lone, game[4, 4].item);

            game.Tap(0, 4);
            // The tap on (0, 4) selects the three 1s on the bottom row.
            Assert.Equal(3, TestSupport.Get<BoardSelection>(game.gc, "_selection").Count);
            var above = game[1, 3].item;
            game.Tap(2, 4);
            // While the merge is pending, the tap feedback shows the value-2 predicted sprite.
            Assert.Same(Main.instance.GetItemSpriteSet(2).predicted, TestSupport.Get<SpriteRenderer>(game.gc, "_tapFeedbackItem").sprite);
            Assert.Equal(GameState.BoardPhases, game.state);
            game.Run(() => game.Turns == 2);

            // Merging three 1s gives a 2 at the tapped member and 15 points. Columns 0 and 1 each
            // lose an item, so the 3 from (1, 3) and the 4 from (0, 3) fall one row, and row 0 is
            // refilled.
            Assert.Equal(2, game[2, 4].item.value);
            Assert.Equal(15, game.score);
            Assert.Same(above, game[1, 4].item);
            Assert.Equal(4, game[0, 4].item.value);
            Assert.True(game[0, 0].item.value >= 1 && game[1, 0].item.value <= 3);
            Assert.Equal(1, game.movesUsed);
            Assert.Equal(2, PlayerProgress.instance.highestGemValueMade);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Powerups_SwapDestroyAndUpgradeSpendAUseThenResolveTheBoardWithoutTakingAMove()
        {
            // Swap comes from the level as one free use. Destroy and Upgrade are unlocked and
            // bought in the before action, which runs ahead of Initialize.
            var game = new Play(new[] { "33343", "43434", "34343", "43434", "34343" }, 10, new[] { "MakeItem 9 1" });
            game.level.freePowerups.Add(new LevelFreePowerup { type = PowerupType.Swap, amount = 1 });
            game.Start(() =>
            {
                foreach (var unlock in new[] { ProgressEvent.Unlock_Swap, ProgressEvent.Unlock_Destroy, ProgressEvent.Unlock_Upgrade }) PlayerProgress.instance.ReceiveProgressEvent(unlock);
                Inventory.instance.GetCurrency(CurrencyType.Destroy).Adjust(1);
                Inventory.instance.GetCurrency(CurrencyType.Upgrade).Adjust(1);
            });
            var four = game[3, 2].item;
            var three = game[2, 2].item;

            // Swaps the 3 at (2, 2) with the 4 at (3, 2). The 4 moves fully to its new board
            // position.
            game.Use(PowerupType.Swap, 2, 2, 3, 2);
            Assert.Same(four, game[2, 2].item);
            Assert.Same(three, game[3, 2].item);
            Assert.Equal(game.board.GetPositionAt(2, 2), four.transform.localPosition);
            Assert.Equal(0, game.Powerup(PowerupType.Swap).freeUses);

            var above = game[4, 3].item;
            // Destroys the 3 at (4, 4). The 4 above it falls into its place and a new item fills
            // (4, 0).
            game.Use(PowerupType.Destroy, 4, 4);
            Assert.Same(above, game[4, 4].item);
            Assert.NotNull(game[4, 0].item);
            Assert.Equal(0, Inventory.instance.GetCurrency(CurrencyType.Destroy).total);

            // Upgrading the 3 at (0, 4) gives a 4, and the score reaches 30. None of the three
            // powerups uses a move.
            game.Use(PowerupType.Upgrade, 0, 4);
            Assert.Equal(4, game[0, 4].item.value);
            Assert.Equal(30, game.score);
            Assert.Equal(0, Inventory.instance.GetCurrency(CurrencyType.Upgrade).total);
            Assert.Equal(0, game.movesUsed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EndOfLevel_MeetingTheObjectivesWinsWithStarsFromTheScoreAndFinishLevelPays()
        {
            // Merging the three 1s into a 2 meets "MakeItem 2 1" on the first move.
            var game = new Play(new[] { "34343", "43434", "34343", "43434", "11143" }, 10, new[] { "MakeItem 2 1" }).Start();
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
            int before = premium.totalIncludingDeferredAdjustments;

            game.Merge(2, 4, 0, 4);
            // During the win sequence the back button does not open the pause dialog.
            Engine.Frame();
            // The Escape key is held for exactly one frame and then released.
            Input.keysDown.Add(KeyCode.Escape);
            Engine.Frame();
            Input.keysDown.Clear();
            Assert.False(DialogManager.HasModalDialog<PauseDialog>());
            game.Run(() => DialogManager.HasModalDialog<GameWonDialog>());

            Assert.Equal(new[] { "start", "turn", "objective", "won" }, game.del.seen);
            Assert.Equal(GameState.Won, game.state);
            var state = World.firstWorld.levels[0].levelState;
            Assert.Equal(game.score, state.highScore);
            // Stars follow the score thresholds from the constructor: at least 1000 is Hard, at
            // least 100 is Medium, at least 50 is Easy. The assertion below requires at least
            // Medium.
            Assert.Equal(game.score >= 1000 ? Difficulty.Hard : game.score >= 100 ? Difficulty.Medium : game.score >= 50 ? Difficulty.Easy : Difficulty.None, state.completedDifficulty);
            Assert.True(game.score >= 100, "score " + game.score);
            // A Medium win pays 10 + 20 = 30 premium currency. A Hard win adds 30 more.
            Assert.Equal(10 + 20 + (game.score >= 1000 ? 30 : 0), premium.totalIncludingDeferredAdjustments - before);
            Assert.Equal(game.score.ToString(), TestSupport.Get<TMPro.TextMeshProUGUI>(DialogManager.GetModalDialog<GameWonDialog>().GetComponent<GameWonDialog>(), "_scoreText").text);
            Assert.Empty(Errors);
        }

        // A hidden objective display (no trail to fly) moves on to the next objective of its list from that one's first count.
        [Fact]
        public void EndOfLevel_QueuedObjectivesOfAHiddenDisplayCompleteInTurn()
        {
            // Both objectives are in one list, so there is a single display, which is then hidden.
            var game = new Play(new[] { "34343", "43434", "34343", "43434", "11122" }, 10, new[] { "MakeItem 2 1", "MakeItem 3 1" }).Start();
            TestSupport.Get<Dictionary<List<LevelObjective>, ObjectiveDisplay>>(game.gc, "_objectiveDisplays").Values.Single().gameObject.SetActive(false);

            // The first merge turns the 1s into a 2 at (2, 4), giving three 2s on the bottom row.
            // The second merge turns those into a 3 at (4, 4), which completes the queued
            // "MakeItem 3 1".
            game.Merge(2, 4, 0, 4);
            game.Merge(4, 4, 2, 4);
            game.Run(() => DialogManager.HasModalDialog<GameWonDialog>());
            Assert.Equal(new[] { "start", "turn", "objective", "turn", "objective", "won" }, game.del.seen);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EndOfLevel_RunningOutOfMovesWithObjectivesLeftLoses()
        {
            // With a one-move limit and an objective of making a 9, the first merge ends in
            // PreLoss and the NoMovesDialog.
            var game = new Play(new[] { "34343", "43434", "34343", "43434", "11143" }, 1, new[] { "MakeItem 9 1" }).Start();
            var lives = Inventory.instance.GetCurrency(CurrencyType.Lives);
            int full = lives.total;

            game.Merge(2, 4, 0, 4);
            Assert.Equal(GameState.PreLoss, game.state);
            Assert.Equal(new[] { "start", "turn", "lost" }, game.del.seen);
            // Giving up turns PreLoss into Lost. That records one failure and takes one life.
            DialogManager.GetModalDialog<NoMovesDialog>().GetComponent<NoMovesDialog>().GiveUp();
            game.Run(() => DialogManager.HasModalDialog<GameLostDialog>());

            Assert.Equal(GameState.Lost, game.state);
            Assert.Equal(1, World.firstWorld.levels[0].levelState.failCount);
            Assert.Equal(full - 1, lives.total);
            Assert.Empty(Errors);
        }

        // The device's back button opens the pause dialog: the board takes no tap until Resume; Back to map ends the level,
        // lost by PauseQuit.
        [Fact]
        public void Pause_ResumeGoesOnWithTheLevel_BackToMapEndsItAsAPauseQuitLoss()
        {
            var game = new Play(new[] { "34343", "43434", "34343", "43434", "11143" }, 10, new[] { "MakeItem 9 1" }).Start();
            Func<PauseDialog> pause = () =>
            {
                Input.keysDown.Add(KeyCode.Escape);
                // finally clears the key even if the frame throws, so Escape is never left held
                // for later frames.
                try { Engine.Frame(); }
                finally { Input.keysDown.Clear(); }
                return DialogManager.GetModalDialog<PauseDialog>().GetComponent<PauseDialog>();
            };

            var dialog = pause();
            // While paused, time is stopped and the tap on (0, 4) selects nothing.
            Assert.Equal(0f, Time.timeScale);
            game.Tap(0, 4);
            Assert.Equal(0, TestSupport.Get<BoardSelection>(game.gc, "_selection").Count);
            dialog.Resume();
            Engine.Run(2);   // the dialog closes, then leaves the modal stack
            Assert.Equal(1f, Time.timeScale);
            // After Resume, a merge plays normally and uses one move.
            game.Merge(2, 4, 0, 4);
            Assert.Equal(1, game.movesUsed);

            ServicesScene.CaptureMentorEvents(events =>
            {
                SoltaVex.Services.Mentor.Mentor.Instance.deferSendingEvents = false;   // as the backend's uid does
                pause().BackToMap();
                game.Run(() => DialogManager.HasModalDialog<GameLostDialog>());
                // Exactly one levelEnd event is expected, and it carries the reason PauseQuit.
                Assert.Equal("PauseQuit", (string)events.Single(e => (string)e["event"] == "levelEnd")["data"]["reason"]);
            });
            Assert.Equal(GameState.Lost, game.state);
            Assert.Equal(1, World.firstWorld.levels[0].levelState.failCount);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Combos_ConsecutiveBigMatchesRaiseTheComboLevelMultiplyTheScoreAndCostNoMove()
        {
            // The bottom row has four 1s. Column 4 holds four 2s above a 3.
            var game = new Play(new[] { "34342", "43432", "34342", "43432", "11113" }, 10, new[] { "MakeItem 9 1" }).Start();

            // Merging four 1s scores 20 and turns combo mode on while the combo level is still 0.
            game.Merge(3, 4, 0, 4);
            Assert.Equal(20, game.score);
            Assert.Equal(0, TestSupport.Get<int>(game.gc, "_comboLevel"));
            Assert.True(TestSupport.Get<bool>(game.gc, "_isComboModeActive"));

            // The four 2s in column 4 are untouched by the first merge. They score 30, doubled at
            // combo level 1, so the total is 20 + 60 = 80. The assertion expects movesUsed to
            // still be 0 after both merges.
            game.Merge(4, 3, 4, 0);
            Assert.Equal(20 + 30 * 2, game.score);
            Assert.Equal(1, TestSupport.Get<int>(game.gc, "_comboLevel"));
            Assert.Equal(0, game.movesUsed);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Hints_AfterTheDelayTheBigMatchShimmers_DetectMatchFindsTheBestScoringGroup_AScreenTapIsCuedAtItsCentre()
        {
            // The four 1s form the big match. The two 5s at (0, 2) and (1, 2) are the only other
            // group.
            var game = new Play(new[] { "34343", "43434", "55343", "43434", "11113" }, 10, new[] { "MakeItem 9 1" }).Start();
            var big = Enumerable.Range(0, 4).Select(c => game[c, 4].item).ToList();
            var hint = TestSupport.Get<Material>(big[0], "_hintShimmerMaterial");

            float start = Time.time;
            game.Run(() => game.board.GetSpaces(s => s.item != null && s.item.sprite.sharedMaterial == hint).Count > 0);
            // The shimmer first appears at least 3 s of game time after the turn begins.
            Assert.True(Time.time - start >= 3f);
            Assert.Equal(big, game.board.GetSpaces(s => s.item != null && s.item.sprite.sharedMaterial == hint).Select(s => s.item));

            var detect = ScriptableObject.CreateInstance<DetectMatch>();
            Assert.True(game.gc.DetectMatch(detect));
            // With the default settings, every space except the two 5s is darkened.
            Assert.Equal(new[] { "0,2", "1,2" }, game.board.GetSpaces(s => !TestSupport.Get<GameObject>(s, "_darkenOverlay").activeSelf).Select(s => s.pos.col + "," + s.pos.row));
            Set(detect, "_mustBeBigMatch", true, "_applyBlackout", false);
            Assert.True(game.gc.DetectMatch(detect));
            // No two 3s on this board touch each other, so asking for a value-3 group finds none.
            Set(detect, "_mustBeBigMatch", false, "_gemValue", 3);
            Assert.False(game.gc.DetectMatch(detect));

            // The cursor of a forced tap on the screen stands at the screen's centre.
            Camera.main.transform.position = new Vector3(1f, 2f, -10f);
            // The camera is moved first, so the indicator's x and y must follow the camera's
            // position.
            game.gc.StartCoroutine(game.gc.ForceTapOnUI(GameUITapTarget.Screen, Prefab<Animator>().gameObject));
            var cursor = TestSupport.Get<GameObject>(game.gc, "_forcedTapIndicator").transform.position;
            Assert.Equal(new[] { 1f, 2f }, new[] { cursor.x, cursor.y });
            Assert.Empty(Errors);
        }

        [Fact]
        public void Powerups_TargetsTheyCannotTakeAreRefusedAndSpendNothing()
        {
            // One mechanic is placed at (0, 0), and the board has a non-digit character at (2, 2).
            // Every powerup is unlocked and holds one use.
            var game = new Play(new[] { "53434", "43434", "34b43", "43434", "11343" }, 10, new[] { "MakeItem 9 1" }, "Collector 0 0 2");
            game.Start(() =>
            {
                foreach (var type in new[] { PowerupType.Swap, PowerupType.Destroy, PowerupType.Upgrade })
                {
                    PlayerProgress.instance.ReceiveProgressEvent(type.ToProgressEvent());
                    // Relies on each PowerupType value converting to the CurrencyType of the same
                    // number.
                    Inventory.instance.GetCurrency((CurrencyType)type).Adjust(1);
                }
            });

            game.Use(PowerupType.Destroy, 0, 0);
            game.Use(PowerupType.Upgrade, 2, 2);
            // The three taps of the swap are refused. The powerup stays selected, no currency is
            // spent and the board is unchanged.
            game.Use(PowerupType.Swap, 0, 4, 1, 4, 3, 3);
            Assert.True(game.Powerup(PowerupType.Swap).isSelected);
            Assert.All(new[] { CurrencyType.Swap, CurrencyType.Destroy, CurrencyType.Upgrade }, t => Assert.Equal(1, Inventory.instance.GetCurrency(t).total));
            Assert.Equal("53434/43434/34b43/43434/11343", Values(game.board));
            Assert.Equal(GameState.PlayersTurn, game.state);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EndOfLevel_TheFirstWinOfTheEggLevelGivesTheNextWorldsDragonAndHatchesTheEgg()
        {
            // egg is set in the initializer, ahead of Start, as it must be.
            var game = new Play(new[] { "34343", "43434", "34343", "43434", "11143" }, 10, new[] { "MakeItem 2 1" }) { egg = true }.Start();

            game.Merge(2, 4, 0, 4);
            game.Run(() => game.del.seen.Contains("egg"));

            Assert.Equal(new[] { "start", "turn", "objective", "won", "egg" }, game.del.seen);
            // The first egg-level win also grants the Unlock_Destroy progress event.
            Assert.True(PlayerProgress.instance.HasProgressEvent(ProgressEvent.Unlock_Destroy));
            Assert.Equal(game.score, World.firstWorld.eggLevelInfo.level.levelState.highScore);
            Assert.Empty(Errors);
        }

        [Fact]
        public void EndOfLevel_NoGroupLeftLosesEvenWithMovesLeft()
        {
            var game = new Play(new[] { "34345", "43436", "34345", "43431", "34341" }, 10, new[] { "MakeItem 9 1" });
            // Every refill is a 9, so refilled values are known in advance.
            game.level.minDrop = game.level.maxDrop = 9;
            game.Start().del.continueLoss = false;

            // Merging the 1s at (4, 3) and (4, 4) makes a 2 at (4, 4). The 5, 6 and 5 above it
            // fall one row and a 9 fills the top, giving column 4 as 9, 5, 6, 5, 2. With no equal
            // neighbours left, the controller reports no matches.
            game.Merge(4, 4, 4, 3);

            Assert.Equal("34349/43435/34346/43435/34342", Values(game.board));
            Assert.Equal(GameState.PreLoss, game.state);
            Assert.Equal(new[] { "start", "turn", "nomatches" }, game.del.seen);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Mechanics_BlockerIceAndMudNextToOrUnderAMergeProgressAndCountTowardTheirObjectives()
        {
            var game = new Play(new[] { "34343", "43434", "34343", "43.34", "11143" }, 10,
                new[] { "Blocker 0 1", "Breakable 0 0", "Clearable 0 1", "MakeItem 9 1" }, "Blocker 2 3 1", "Breakable 3 4 1", "Clearable 0 4 1").Start();
            // The space at (2, 3) starts without an item, and (3, 4) cannot be selected at first.
            Assert.Null(game[2, 3].item);
            Assert.False(game[3, 4].CanSelectItemHere());

            game.Merge(2, 4, 0, 4);

            // The merge at (2, 4) completes the three mechanic objectives at once. The MakeItem 9
            // objective remains, so the level is not won.
            Assert.Equal(3, game.del.seen.Count(s => s == "objective"));
            Assert.All(new[] { MechanicType.Blocker, MechanicType.Breakable, MechanicType.Clearable }, t =>
            {
                Assert.Null(game.gc.GetCurrentObjective(t));
                Assert.Equal(0, game.board.GetAmountOfMechanicRemaining(t));
            });
            Assert.False(game.gc.AreWinConditionsMet());
            // The score adds the merge's 15 to the mechanics' points, for 44 in all.
            Assert.Equal(15 + 15 + 7 + 7, game.score);
            Assert.True(game[3, 4].CanSelectItemHere() && !game[0, 4].HasMechanic(MechanicType.Clearable) && game[2, 3].item != null);
            Assert.Empty(Errors);
        }

        [Fact]
        public void Mechanics_CollectorCatcherAndHoarderFedOnTheBoardCompleteAndUpgradeTheirItem()
        {
            var game = new Play(new[] { "53434", "43434", "35353", "34342", "43442" }, 10,
                new[] { "Collector 0 1", "Catcher 0 0", "Hoarder 0 1", "MakeItem 9 1" }, "Collector 0 0 2", "Catcher 4 4 1", "Hoarder 2 4 1").Start();

            // These objectives complete while the level starts, before any tap, and no move is
            // used.
            Assert.Equal(3, game.del.seen.Count(s => s == "objective"));
            Assert.All(new[] { MechanicType.Collector, MechanicType.Catcher, MechanicType.Hoarder }, t => Assert.Null(game.gc.GetCurrentObjective(t)));
            // Each fed item is upgraded by one: the 5 at (0, 0) becomes 6, the 2 at (4, 4) becomes
            // 3, and the 4 at (2, 4) becomes 5.
            Assert.Equal(6, game[0, 0].item.value);
            Assert.Equal(3, game[4, 4].item.value);
            Assert.Equal(5, game[2, 4].item.value);
            Assert.Equal(0, game.movesUsed);
            Assert.Empty(Errors);
        }
    }
}
