/*
 * Checks the game's economy end to end: campaign data, progress, currencies, finishing levels,
 * store, daily reward and repeaters. Each test calls Begin first for a fresh engine, fresh
 * singletons and small JSON content files registered as downloaded content; most then call
 * TestSupport.Saves so progress and inventory persist to save.dat. Helpers such as Store, Dialogs
 * and RepeaterDisplay build only the scene objects a feature needs, filling private serialized
 * fields through TestSupport.Set. Frames run through Engine.Run, RunUntil and Frame at a chosen
 * Engine.frameTime, so timed rules are checked in simulated seconds; Pump instead runs frames in
 * real time while a local game server answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Campaign data, progress, currencies, finishing a level, store, daily reward and repeaters, over
    /// small content files each test writes where ContentManager finds downloaded content.
    /// </summary>
    public class EconomyTests
    {
        /// <summary>
        /// Content paths mapped to JSON. Core lists w1 then w2, special holds only intro, and
        /// weekly is empty. w1's egg level needs 2 stars, and w1 has a repeater paying 3 Premium
        /// every 60 s. The economy file gives 100 starting premium, 5 lives regaining one each 60
        /// s, and 10, 20 and 30 premium for easy, medium and hard stars. Later tests trace these
        /// numbers.
        /// </summary>
        static readonly Dictionary<string, string> Files = new Dictionary<string, string>
        {
            { "campaigns/core.json", "{\"_name\":\"core\",\"_worldIdentifiers\":[\"w1\",\"w2\"]}" },
            { "campaigns/special.json", "{\"_name\":\"special\",\"_worldIdentifiers\":[\"intro\"]}" },
            { "campaigns/weekly.json", "{\"_name\":\"weekly\",\"_worldIdentifiers\":[]}" },
            { "worlds/w1.json", "{\"_eggLevelInfo\":{\"_starsRequired\":2,\"_levelIdentifier\":\"w1_egg\"},\"_repeaterSetting\":{\"_amount\":3,\"_timeRequired\":60,\"_type\":\"Premium\"},\"_levelIdentifiers\":[\"w1_1\",\"w1_2\"],\"_bundleName\":\"w1\"}" },
            { "worlds/w2.json", "{\"_eggLevelInfo\":{\"_starsRequired\":1,\"_levelIdentifier\":\"w2_egg\"},\"_levelIdentifiers\":[\"w2_1\"],\"_bundleName\":\"w2\"}" },
            { "worlds/intro.json", "{\"_eggLevelInfo\":{\"_levelIdentifier\":\"intro_egg\"},\"_levelIdentifiers\":[\"intro_1\"],\"_bundleName\":\"intro\"}" },
            { "settings/economy.json", "{\"_startingPremiumAmount\":100,\"_livesCap\":5,\"_livesRegenRate\":60,\"_premiumRewardEasyStar\":10,\"_premiumRewardMediumStar\":20,\"_premiumRewardHardStar\":30}" },
        };

        /// <summary>
        /// Persistent data path handed back by TestSupport.Begin; SavePath puts save.dat inside it.
        /// </summary>
        string _persistent;
        /// <summary>
        /// Local manifest that every content file and bundle is registered in, so ContentManager
        /// resolves them as already on the device.
        /// </summary>
        ContentManifest _local;
        /// <summary>
        /// Main as built by WorldStage.MakeMain; tests set its private settings fields before code
        /// reaches them through Main.instance.
        /// </summary>
        Main _main;

        string SavePath { get { return Path.Combine(_persistent, "save.dat"); } }

        /// <summary>Fresh engine, singletons and content; Main as the scene holds it (inactive: no launch).</summary>
        void Begin()
        {
            _persistent = TestSupport.Begin();
            TestSupport.FreshProcess();
            // Declined by default, so a billed purchase fails unless a test sets
            // approveNextPurchase to true first.
            UnityPurchasing.approveNextPurchase = false;

            // The settings instance goes into GameSettings' static _mainCache, so lookups of the
            // game settings find this one pointing at settings/economy.json.
            var gameSettings = ScriptableObject.CreateInstance<GameSettings>();
            TestSupport.Set(gameSettings, "_economySettingsContentPath", "settings/economy.json");
            TestSupport.Set(typeof(GameSettings), "_mainCache", gameSettings);

            _main = WorldStage.MakeMain();
            // The launch opens a session (offline too) under the device's identity.
            TestSupport.Set(_main.backendManager, "_currentIdentifier", BackendUserIdentifier.FromPlatform());

            _local = new ContentManifest();
            // Every Files entry is written, then a 5x5 level file for each level the worlds name,
            // egg levels included.
            foreach (var file in Files)
                Content(file.Key, file.Value);
            foreach (var level in new[] { "w1_1", "w1_2", "w1_egg", "w2_1", "w2_egg", "intro_1", "intro_egg" })
                Content("levels/" + level + ".json", "{\"columns\":5,\"rows\":5}");
        }

        void Content(string relativePath, string json) { TestSupport.Content(_local, relativePath, json); }

        /// <summary>
        /// Gives target as loaded from key in save.dat, so assertions check what was persisted
        /// rather than the live objects.
        /// </summary>
        T Saved<T>(string key, T target) { return TestSupport.Saved(SavePath, key, target); }

        // ---- the scene parts the store and daily reward dialogs need ----

        static C Node<C>(Transform parent, string name) where C : Component
        {
            // Makes a child named name under parent, keeping local placement (SetParent with
            // false). It returns the C already on the object when there is one, which for C =
            // Transform is the transform every GameObject has; otherwise it adds a new C.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.GetComponent<C>() ?? go.AddComponent<C>();
        }

        /// <summary>
        /// Builds on Node&lt;Transform&gt;. Passing false gives hidden parts, such as the store
        /// headers, that start inactive.
        /// </summary>
        static GameObject Child(Transform parent, string name, bool active = true)
        {
            var go = Node<Transform>(parent, name).gameObject;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// T is added after the extra types, so a GetItemDialog prefab gets its Animator first.
        /// wire then fills T's private fields with children of the prefab root.
        /// </summary>
        static GameObject Prefab<T>(Action<T, Transform> wire, params Type[] more) where T : Component
        {
            var prefab = Engine.CreatePrefab(typeof(T).Name, more.Concat(new[] { typeof(T) }).ToArray());
            wire(prefab.GetComponent<T>(), prefab.transform);
            return prefab;
        }

        static IList ListOf(Type owner, string nestedType)
        {
            // The nested type is non-public, so an empty List of it is made through reflection to
            // match the field's declared type.
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(owner.GetNestedType(nestedType, BindingFlags.NonPublic)));
        }

        static Sprite Icon()
        {
            // A 1x1 sprite over a new texture, used wherever a field only needs some sprite.
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        }

        /// <summary>The scene's DialogManager, with a reward dialog, an error dialog and the given dialogs (not modal).</summary>
        static void Dialogs(params GameObject[] prefabs)
        {
            // The reward dialog shown per granted item: its parts are children named Rays, Item
            // and Count, and its ray colour list is empty.
            var getItem = Prefab<GetItemDialog>((d, t) =>
            {
                TestSupport.Set(d, "_rayColorSettings", ListOf(typeof(GetItemDialog), "RayColorSetting"));
                TestSupport.Set(d, "_rays", Node<Image>(t, "Rays"));
                TestSupport.Set(d, "_itemImage", Node<Image>(t, "Item"));
                TestSupport.Set(d, "_itemText", Node<TextMeshProUGUI>(t, "Count"));
            }, typeof(Animator));
            // The error dialog. Its option button is an inactive template with a Label child, so
            // any visible button is a copy the dialog makes; the store test finds that copy by
            // activeSelf.
            var error = Prefab<ScrollableSimpleDialog>((d, t) =>
            {
                var option = Node<Button>(t, "Option");
                Node<TextMeshProUGUI>(option.transform, "Label");
                option.gameObject.SetActive(false);
                TestSupport.Set(d, "_buttonTemplate", option.gameObject);
                TestSupport.Set(d, "_title", Node<TextMeshProUGUI>(t, "Title"));
                TestSupport.Set(d, "_message", Node<TextMeshProUGUI>(t, "Message"));
                TestSupport.Set(d, "_preambleText", Node<TextMeshProUGUI>(t, "Preamble"));
            });
            // Reward and error dialogs come first, then the given ones, each paired with false.
            WorldStage.Dialogs(new[] { getItem, error }.Concat(prefabs).Select(p => (p, false)).ToArray());
        }

        /// <summary>Dismisses each reward dialog as it shows, as the player taps it, until done; gives the number shown.</summary>
        static int TapRewards(Func<bool> done)
        {
            // The set makes each dialog get tapped once, even while it is still found over several
            // frames. Its count is the number of rewards shown.
            var tapped = new HashSet<GetItemDialog>();
            // Fails the test if done is still false after 3000 frames.
            Assert.True(Engine.RunUntil(() =>
            {
                foreach (var dialog in Object.FindObjectsOfType<GetItemDialog>())
                    if (tapped.Add(dialog)) dialog.HandleTapped();
                return done();
            }, 3000));
            return tapped.Count;
        }

        /// <summary>Runs frames in real time while the game server answers.</summary>
        static bool Pump(Func<bool> done, int milliseconds = 5000)
        {
            // Counts wall-clock time, not frames, because the server answers on its own time.
            // Frames run until done or until milliseconds pass, with a 2 ms sleep between them. A
            // false result also serves to check that something does not appear within a short
            // wait.
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < milliseconds)
            {
                Engine.Frame();
                if (done()) return true;
                Thread.Sleep(2);
            }
            return false;
        }

        /// <summary>
        /// Three packs traced in the store tests. Gems is billed (product ID, no premium cost) and
        /// gives 500 premium, two of a powerup and 60 minutes of infinite lives. Swaps costs 40
        /// premium, is one-time and skips confirmation. Destroys costs 1000, more than the balance
        /// ever reaches in these tests.
        /// </summary>
        const string StoreData = "{\"_packs\":[" +
            "{\"_id\":\"gems\",\"_displayName\":\"Gems\",\"_rowCounts\":[],\"_billingAndroidProductID\":\"pack.gems\",\"_storeItems\":[" +
                "{\"_type\":\"PremiumCurrencyItem\",\"_json\":\"{\\\"_number\\\":500}\"}," +
                "{\"_type\":\"PowerupItem\",\"_json\":\"{\\\"_powerupType\\\":10,\\\"_number\\\":2}\"}," +
                "{\"_type\":\"InfiniteLivesItem\",\"_json\":\"{\\\"_durationMinutes\\\":60}\"}]}," +
            "{\"_id\":\"swaps\",\"_displayName\":\"Swaps\",\"_rowCounts\":[],\"_premiumCurrencyCost\":40,\"_bypassConfirmation\":true,\"_isOneTimePurchase\":true,\"_storeItems\":[" +
                "{\"_type\":\"PowerupItem\",\"_json\":\"{\\\"_powerupType\\\":10,\\\"_number\\\":3}\"}]}," +
            "{\"_id\":\"destroys\",\"_displayName\":\"Destroys\",\"_rowCounts\":[],\"_premiumCurrencyCost\":1000,\"_bypassConfirmation\":true,\"_storeItems\":[" +
                "{\"_type\":\"PowerupItem\",\"_json\":\"{\\\"_powerupType\\\":11,\\\"_number\\\":5}\"}]}]}";

        static string Hook(string id)
        {
            // One purchase hook pack per id: 10 premium for one MoveSetItem, bypassing
            // confirmation.
            return "{\"_id\":\"" + id + "\",\"_rowCounts\":[],\"_premiumCurrencyCost\":10,\"_bypassConfirmation\":true,\"_storeItems\":[{\"_type\":\"MoveSetItem\",\"_json\":\"{\\\"_number\\\":1}\"}]}";
        }

        /// <summary>Store content and settings, analytics, and the store dialogs (store, pack, item, lives store).</summary>
        void Store()
        {
            Content("store/storeData.json", StoreData);
            Content("store/purchaseHooks.json", "{\"_noMovesPurchase\":" + Hook("moves") + ",\"_destroyerPurchase\":" + Hook("destroyer") +
                ",\"_swapperPurchase\":" + Hook("swapper") + ",\"_upgraderPurchase\":" + Hook("upgrader") + "}");
            // The store settings asset points at the two content files above; each of its six item
            // icon fields gets a sprite.
            var settings = ServicesScene.Asset<StoreSettings>("{\"_storeDataContentPath\":\"store/storeData.json\",\"_purchaseHooksDataContentPath\":\"store/purchaseHooks.json\"}");
            foreach (var icon in new[] { "_upgradeItemIcon", "_destroyItemIcon", "_swapItemIcon", "_premiumCurrencyIcon", "_lifeIcon", "_infLifeIcon" })
                TestSupport.Set(settings, icon, Icon());
            TestSupport.Set(_main, "_storeSettings", settings);
            // Main's localization settings get an empty SystemLocalizationSettings, set as a
            // private field like the store settings.
            var localization = new Main.LocalizationSettings();
            TestSupport.Set(localization, "_systemLocalizationSettings", ScriptableObject.CreateInstance<SystemLocalizationSettings>());
            TestSupport.Set(_main, "_localizationSettings", localization);
            new GameObject("Mentor").AddComponent<MentorManager>();

            // The prefabs nest. An item display has an icon and count text. A pack display has a
            // buy button, price text, a spinner, and a contents root filled with rows of item
            // displays. The store and the lives store both take the pack prefab.
            var item = Prefab<StoreItemDisplay>((d, t) =>
            {
                TestSupport.Set(d, "_icon", Node<Image>(t, "Icon"));
                TestSupport.Set(d, "_countText", Node<TextMeshProUGUI>(t, "Count"));
            });
            var pack = Prefab<StorePackDisplay>((d, t) =>
            {
                TestSupport.Set(d, "_purchaseButton", Node<Button>(t, "Buy"));
                TestSupport.Set(d, "_purchaseButtonPriceText", Node<TextMeshProUGUI>(t, "Price"));
                TestSupport.Set(d, "_purchaseButtonSpinner", Child(t, "Spinner"));
                TestSupport.Set(d, "_contentsRoot", Child(t, "Contents"));
                TestSupport.Set(d, "_contentsRowPrefab", Engine.CreatePrefab("Row"));
                TestSupport.Set(d, "_contentsRowItemPrefab", item);
            });
            var store = Prefab<StoreDisplay>((d, t) =>
            {
                TestSupport.Set(d, "_largeStorePackDisplayPrefab", pack);
                TestSupport.Set(d, "_smallStorePackDisplayPrefab", pack);
                TestSupport.Set(d, "_storeContentsRoot", Child(t, "Packs"));
                // Headers start inactive.
                foreach (var header in new[] { "_powerupsHeader", "_premiumHeader", "_defaultHeader" })
                    TestSupport.Set(d, header, Child(t, header, false));
            });
            var lives = Prefab<LivesStoreDisplay>((d, t) =>
            {
                TestSupport.Set(d, "_storePackDisplayPrefab", pack);
                TestSupport.Set(d, "_storeContentsRoot", Child(t, "Packs"));
                TestSupport.Set(d, "_regenTimeText", Node<TextMeshProUGUI>(t, "Regen"));
            });
            Dialogs(store, lives);
        }

        // ---- 1. Campaign, world and level data ----

        [Fact]
        public void Campaign_LoadsWorldsAndLevelsByNameAndResolvesNeighboursAndEggLevel()
        {
            Begin();

            // Core's worlds come in file order; firstWorld and firstLevel are expected to be the
            // first world of core and its first level.
            var core = Campaign.coreCampaign;
            Assert.Equal(new[] { "w1", "w2" }, core.worlds.Select(x => x.name));
            var w1 = core.worlds[0];
            var w2 = core.worlds[1];
            Assert.Same(w1, World.firstWorld);
            Assert.Same(w2, w1.nextWorld);
            Assert.Same(w1, w2.previousWorld);
            Assert.Null(w1.previousWorld);
            Assert.Null(w2.nextWorld);

            Assert.Equal(new[] { "w1_1", "w1_2" }, w1.levels.Select(x => x.name));
            Assert.Same(w1.levels[0], Level.firstLevel);
            // The egg level follows w1's last regular level in the chain and ends it. It is
            // numbered 3, after w1_1 and w1_2, and belongs to w1.
            var egg = w1.eggLevelInfo.level;
            Assert.Equal("w1_egg", egg.name);
            Assert.True(egg.isEggLevel);
            Assert.False(w1.levels[1].isEggLevel);
            Assert.Same(egg, w1.levels[1].nextLevel);
            Assert.Same(w1.levels[1], egg.previousLevel);
            Assert.Null(egg.nextLevel);
            Assert.Equal(3, egg.displayNumber);
            Assert.Same(w1, egg.world);

            // introLevel is the level of the special campaign's intro world.
            Assert.Equal("intro_1", Level.introLevel.name);
            Assert.Same(Campaign.weeklyCampaign, Campaign.GetCampaign(CampaignType.Weekly));
        }

        [Fact]
        public void World_AccessRequirementsFollowTheBundlesOnDeviceAndServer()
        {
            Begin();
            // On the device, w1 is at version 1. The server lists w1 at 1 and w2 at 2, so w2's
            // bundle is missing locally.
            TestSupport.Bundle(_local, "w1", 1, "{\"$type\":\"WorldBundle\"}");
            var remote = new ContentManifest();
            remote.UpdateBundle("w1", "bundles/w1", 1);
            remote.UpdateBundle("w2", "bundles/w2", 2);
            ContentManager.instance.WriteContentManifest(ContentManifestType.Remote, remote);
            var w1 = Campaign.coreCampaign.worlds[0];
            var w2 = Campaign.coreCampaign.worlds[1];

            // Offline, the next world's bundle can only come once the game is online.
            Assert.Equal(WorldAccessRequirements.Other, w1.accessRequirements);

            // Setting _isAlive marks the backend online without a server. w1 is then held only by
            // w2's bundle still to download. w2 needs its own bundle plus another requirement,
            // shown as a combined flag.
            TestSupport.Set(Main.instance.backendManager, "_isAlive", true);
            Assert.Equal(WorldAccessRequirements.DownloadNextWorldBundle, w1.accessRequirements);
            Assert.Equal(WorldAccessRequirements.DownloadWorldBundle | WorldAccessRequirements.Other, w2.accessRequirements);

            // A newer bundle on the server that goes with newer baked data needs a restart first.
            remote.SetBakedGameData("bakedGameData.txt", 5);
            remote.UpdateBundle("w1", "bundles/w1", 2);
            Assert.Equal(WorldAccessRequirements.Other, w1.accessRequirements);
        }

        // ---- 2. Progress ----

        [Fact]
        public void Progress_InitializeSessionsUnlocksAndAccessibleWorldsSurviveTheSave()
        {
            Begin();
            TestSupport.Saves();
            var progress = PlayerProgress.instance;
            Assert.Equal("w1_1", progress.playerLocation.level.name);
            Assert.True(progress.isFirstSession);
            // isFirstSession still holds after the first IncrementSession and turns false at the
            // second.
            progress.IncrementSession();
            Assert.True(progress.isFirstSession);
            progress.IncrementSession();
            Assert.False(progress.isFirstSession);

            // Intro from the special campaign comes first. w2 joins only once w1's egg level is
            // completed.
            Assert.Equal(new[] { "intro", "w1" }, progress.accessibleWorlds.Select(x => x.name));
            var w1 = Campaign.coreCampaign.worlds[0];
            w1.eggLevelInfo.level.levelState.completedDifficulty = Difficulty.Easy;
            Assert.Equal(new[] { "intro", "w1", "w2" }, progress.accessibleWorlds.Select(x => x.name));

            // A progress event is kept once and saved at once.
            progress.ReceiveProgressEvent(ProgressEvent.Unlock_Swap);
            progress.ReceiveProgressEvent(ProgressEvent.Unlock_Swap);
            Assert.True(progress.HasProgressEvent(ProgressEvent.Unlock_Swap));
            Assert.False(progress.HasProgressEvent(ProgressEvent.Unlock_Destroy));

            // loaded comes from save.dat, so each assert checks persisted state: the unlock, one
            // completed level (the egg), its difficulty, and the player still at w1_1.
            var loaded = Saved("progress", new PlayerProgress());
            Assert.True(loaded.HasProgressEvent(ProgressEvent.Unlock_Swap));
            Assert.False(loaded.isFirstSession);
            Assert.Equal(1, loaded.completedLevels);
            Assert.Equal(Difficulty.Easy, loaded.GetLevelState(w1.eggLevelInfo.level.levelReference).completedDifficulty);
            Assert.Equal("w1_1", loaded.playerLocation.level.name);

            // The save holds the short [SerializedName] keys, nested ones too.
            string save = File.ReadAllText(SavePath);
            SaveFormat format;
            // The save is compressed; Decompress rewrites save in place and reports the format it
            // found.
            Assert.True(JSONCompressor.Decompress(out format, ref save, null));
            Assert.Contains("\\\"PROG\\\":[11]", save);
            Assert.Contains("\\\"LREF\\\":{\\\"EGG\\\":true", save);
        }

        // ---- 3. Currencies ----

        [Fact]
        public void Currencies_AdjustDeferAndProcessDeferred()
        {
            Begin();
            TestSupport.Saves();
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
            // Starts at the economy file's 100.
            Assert.Equal(100, premium.total);

            // Deferred adjustments wait: 50 + 20 pending leave total at 100, and 170 counting
            // them. Processing 60 of the 70 gives 160 and the rest gives 170. A second full
            // process finds nothing left and returns false.
            premium.Adjust(50, true);
            premium.Adjust(20, true);
            Assert.Equal(100, premium.total);
            Assert.Equal(170, premium.totalIncludingDeferredAdjustments);
            Assert.True(premium.ProcessPartialDeferred(60));
            Assert.Equal(160, premium.total);
            Assert.True(premium.ProcessAllDeferred());
            Assert.Equal(170, premium.total);
            Assert.False(premium.ProcessAllDeferred());

            // A spend beyond the balance changes nothing and says so.
            bool refused = false;
            premium.onCantAfford += (c, e) => refused = true;
            // Spending 200 against 170 fires onCantAfford and keeps 170; spending 70 then leaves
            // 100.
            premium.Adjust(-200);
            Assert.True(refused);
            Assert.Equal(170, premium.total);
            premium.Adjust(-70);
            Assert.Equal(100, premium.total);

            // A cap of -1 means no cap: setting it keeps the balance.
            premium.SetCap(-1);
            Assert.Equal(100, premium.total);
        }

        [Fact]
        public void Lives_RegenerateOnePerIntervalWhileRunningAndInfiniteLivesRunOut()
        {
            Begin();
            TestSupport.Saves();
            var lives = (LifeCurrency)Inventory.instance.GetCurrency(CurrencyType.Lives);
            // The cap of 5 from the economy file is the start; spending 3 leaves 2.
            Assert.Equal(5, lives.total);
            lives.Adjust(-3);
            Assert.Equal(2, lives.total);

            // One simulated second per frame. 55 s is short of the 60 s interval. 10 more (65 s)
            // gives the third life, 60 more the fourth, and 300 more reaches the cap of 5, where
            // the timer shows a full interval again.
            Engine.frameTime = 1f;
            Engine.Run(55);
            Assert.Equal(2, lives.total);
            Engine.Run(10);
            Assert.Equal(3, lives.total);
            Engine.Run(60);
            Assert.Equal(4, lives.total);
            Engine.Run(300);
            Assert.Equal(5, lives.total);
            Assert.Equal("1:00", lives.regenTimeRemaining);

            // While infinite, lives show full and spending them costs nothing, until the time is up.
            lives.Adjust(-2);
            // The infinite lives time runs on the wall clock, so the test sleeps past the 300 ms
            // and runs one frame for the expiry to register. A spend made while lives are infinite
            // leaves 5.
            lives.GiveInfiniteLives(TimeSpan.FromMilliseconds(300));
            Assert.True(lives.hasInfiniteLives);
            lives.Adjust(-1);
            Assert.Equal(5, lives.total);
            Thread.Sleep(400);
            Engine.Frame();
            Assert.False(lives.hasInfiniteLives);
            lives.Adjust(-1);
            Assert.Equal(4, lives.total);

            // Bought with feedback, they start once the deferred gift is processed.
            lives.GiveInfiniteLives(TimeSpan.FromMinutes(10), true);
            // The second argument defers the gift: nothing changes until ProcessAllDeferred, after
            // which lives are infinite and show full.
            Assert.False(lives.hasInfiniteLives);
            Assert.True(lives.ProcessAllDeferred());
            Assert.True(lives.hasInfiniteLives);
            Assert.Equal(5, lives.total);
        }

        [Fact]
        public void Lives_CatchUpTheTimeTheGameWasClosed()
        {
            Begin();
            TestSupport.Saves();
            var lives = (LifeCurrency)Inventory.instance.GetCurrency(CurrencyType.Lives);
            // 5 - 4 leaves 1.
            lives.Adjust(-4);
            // Saved 150 s ago (two and a half regeneration intervals).
            lives.lastUpdateTime = TimeController.currentTimeStamp - 150;
            PersistentStore.instance.UpdateTrackedObject(Inventory.instance);
            PersistentStore.instance.WriteAll();
            Saved("inventory", new Inventory());

            // The game starts again and loads its save.
            Engine.Reset();
            TestSupport.Set(typeof(Inventory), "_instance", null);
            Inventory.instance.Initialize();
            var local = new LocalPersistenceService(SavePath);
            local.ReadStore();
            PersistentStore.instance.Initialize(local);
            PersistentStore.instance.RegisterObject("inventory", Inventory.instance);
            PersistentStore.instance.ReadAll();
            // Three frames let regeneration catch up. 150 s since the save is two full 60 s
            // intervals, so 1 + 2 = 3 lives, with 30 s left of the third interval, shown as 0:30.
            Engine.Run(3);

            lives = (LifeCurrency)Inventory.instance.GetCurrency(CurrencyType.Lives);
            Assert.Equal(3, lives.total);
            Assert.Equal("0:30", lives.regenTimeRemaining);
        }

        [Fact]
        public void ChallengeCurrencies_CountPerWorldAndSurviveTheSave()
        {
            Begin();
            TestSupport.Saves();
            var w1 = Campaign.coreCampaign.worlds[0];
            var w2 = Campaign.coreCampaign.worlds[1];
            // This currency counts stars per world source and keeps deferred ones apart.
            var easy = (MultiSourcedCurrency)Inventory.instance.GetCurrency(CurrencyType.EasyCompletion);

            // w1 gets 1 now and 1 deferred, and w2 gets 2. The test expects the sourceless
            // Adjust(5) to leave total at 1 + 2 = 3, while w1's count including deferred is 2.
            easy.Adjust(new WorldReference(w1), 1);
            easy.Adjust(new WorldReference(w2), 2);
            easy.Adjust(new WorldReference(w1), 1, true);
            easy.Adjust(5);
            Assert.Equal(1, easy.GetTotalForSource(new WorldReference(w1)));
            Assert.Equal(2, easy.GetTotalForSource(new WorldReference(w1), true));
            Assert.Equal(3, easy.total);
            // w1's egg needs 2 stars; with 1 counted, 1 is still needed and the egg stays locked.
            Assert.Equal(1, w1.worldState.starsNeeded);
            Assert.False(w1.worldState.isEggLevelUnlocked);

            // Released per world, as the world map shows the stars landing.
            Assert.True(easy.ProcessDeferredFromSource(new WorldReference(w1)));
            Assert.True(w1.worldState.isEggLevelUnlocked);
            // Enough stars do not open the egg level on their own: it stays locked until w1_2, the
            // level before it, is completed.
            Assert.True(w1.eggLevelInfo.level.levelState.locked);
            w1.levels[1].levelState.completedDifficulty = Difficulty.Easy;
            Assert.False(w1.eggLevelInfo.level.levelState.locked);

            PersistentStore.instance.UpdateTrackedObject(Inventory.instance);
            PersistentStore.instance.WriteAll();
            // After the save, w1 holds its released 2, w2 holds its 2, and total is 4; the
            // sourceless 5 is still not counted.
            var loaded = (MultiSourcedCurrency)Saved("inventory", new Inventory()).GetCurrency(CurrencyType.EasyCompletion);
            Assert.Equal(2, loaded.GetTotalForSource(new WorldReference(w1)));
            Assert.Equal(2, loaded.GetTotalForSource(new WorldReference(w2)));
            Assert.Equal(4, loaded.total);
        }

        // ---- 4. Finishing a level ----

        [Fact]
        public void FinishLevel_RaisesHighScoreAndPaysEachNewlyCompletedDifficulty()
        {
            Begin();
            TestSupport.Saves();
            var w1 = Campaign.coreCampaign.worlds[0];
            var level = w1.levels[0];
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
            // Reads one challenge currency's count for w1.
            Func<CurrencyType, int> stars = type => ((MultiSourcedCurrency)Inventory.instance.GetCurrency(type)).GetTotalForSource(new WorldReference(w1));

            // Medium on a fresh level pays both the easy and medium stars: 100 + 10 + 20 = 130,
            // with one star each in easy and medium.
            Main.instance.FinishLevel(level, Difficulty.Medium, 500, false, true, false);
            Assert.Equal(500, level.levelState.highScore);
            Assert.Equal(Difficulty.Medium, level.levelState.completedDifficulty);
            Assert.Equal(130, premium.total);
            Assert.Equal(new[] { 1, 1, 0 }, new[] { stars(CurrencyType.EasyCompletion), stars(CurrencyType.MediumCompletion), stars(CurrencyType.HardCompletion) });

            // Replaying lower pays nothing and keeps the best.
            Main.instance.FinishLevel(level, Difficulty.Easy, 300, false, true, false);
            Assert.Equal(500, level.levelState.highScore);
            Assert.Equal(Difficulty.Medium, level.levelState.completedDifficulty);
            Assert.Equal(130, premium.total);

            // Hard adds only the hard star, 30, for 160, so each difficulty pays once.
            Main.instance.FinishLevel(level, Difficulty.Hard, 700, false, true, false);
            Assert.Equal(700, level.levelState.highScore);
            Assert.Equal(160, premium.total);
            Assert.Equal(new[] { 1, 1, 1 }, new[] { stars(CurrencyType.EasyCompletion), stars(CurrencyType.MediumCompletion), stars(CurrencyType.HardCompletion) });

            // Deferred, the rewards wait for the map to show them.
            Main.instance.FinishLevel(w1.levels[1], Difficulty.Easy, 100, true, true);
            Assert.Equal(160, premium.total);
            Assert.Equal(170, premium.totalIncludingDeferredAdjustments);
            Assert.Equal(1, stars(CurrencyType.EasyCompletion));

            // The special campaign (intro) pays nothing.
            Main.instance.FinishLevel(Level.introLevel, Difficulty.Hard, 100, false, false, false);
            Assert.Equal(160, premium.total);
            Assert.Equal(Difficulty.Hard, Level.introLevel.levelState.completedDifficulty);

            // Three completed levels are saved (w1_1, w1_2 and intro_1), and the high score kept
            // is 700.
            var loaded = Saved("progress", new PlayerProgress());
            Assert.Equal(700, loaded.GetLevelState(level.levelReference).highScore);
            Assert.Equal(3, loaded.completedLevels);
        }

        [Fact]
        public void FinishLevel_EggLevelGrantsTheNextWorldsPowerupDragonOnce()
        {
            Begin();
            TestSupport.Saves();
            // w2's bundle on the device carries a _powerupDragon value; finishing w1's egg level
            // is expected to raise Unlock_Destroy from it.
            TestSupport.Bundle(_local, "w2", 1, "{\"$type\":\"WorldBundle\",\"_powerupDragon\":11}");
            var egg = Campaign.coreCampaign.worlds[0].eggLevelInfo.level;
            int unlocks = 0;
            // Counts the log line the progress event writes, so a second grant would show as 2.
            // The handler is removed in finally so it does not reach other tests.
            Application.LogCallback count = (message, stack, type) => { if (message == "Progression Event: Unlock_Destroy") unlocks++; };
            Application.logMessageReceived += count;
            try
            {
                // Finished twice, on easy then hard, yet the unlock is raised once and kept in the
                // save.
                Main.instance.FinishLevel(egg, Difficulty.Easy, 100, false, true, false);
                Main.instance.FinishLevel(egg, Difficulty.Hard, 200, false, false, false);
            }
            finally { Application.logMessageReceived -= count; }

            Assert.Equal(1, unlocks);
            Assert.True(PlayerProgress.instance.HasProgressEvent(ProgressEvent.Unlock_Destroy));
            Assert.True(Saved("progress", new PlayerProgress()).HasProgressEvent(ProgressEvent.Unlock_Destroy));
        }

        // ---- 5. Store ----

        [Fact]
        public void Store_BilledPackIsGrantedOnlyOncePaid()
        {
            Begin();
            TestSupport.Saves();
            Store();
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
            var lives = (LifeCurrency)Inventory.instance.GetCurrency(CurrencyType.Lives);

            var store = DialogManager.ShowDialog<StoreDisplay>();
            // Two frames let the store build its pack displays, one per pack in StoreData.
            Engine.Run(2);
            var displays = store.GetComponentsInChildren<StorePackDisplay>();
            Assert.Equal(3, displays.Length);
            var gems = displays[0];
            // The item texts follow the gems pack: 500 premium, x2 for the powerup, 1H for 60
            // minutes of infinite lives.
            Assert.Equal(new[] { "500", "x2", "1H" }, gems.GetComponentsInChildren<StoreItemDisplay>().Select(x => x.GetComponentInChildren<TextMeshProUGUI>().text));
            Assert.True(gems.GetComponentInChildren<Button>().interactable);
            bool failed = false, bought = false;
            gems.onPurchaseFailure = () => failed = true;
            gems.onPurchase = () => bought = true;

            // The billing stand-in answers unpaid: an error, nothing given.
            gems.HandleBuyPressed();
            // The error message reads PaymentDeclined. Pressing its only active button, the copy
            // of the template, reports the failure, and nothing is granted or deferred.
            var error = Object.FindObjectOfType<ScrollableSimpleDialog>();
            Assert.Equal("PaymentDeclined", error.GetComponentsInChildren<TextMeshProUGUI>().First(x => x.name == "Message").text);
            error.GetComponentsInChildren<Button>().Single(x => x.gameObject.activeSelf).onClick.Invoke();
            Assert.True(failed);
            Assert.Equal(100, premium.totalIncludingDeferredAdjustments);
            Assert.False(lives.hasInfiniteLives);

            // Paid: the store closes and each item is shown, then given.
            UnityPurchasing.approveNextPurchase = true;
            gems.HandleBuyPressed();
            // Three rewards are tapped, one per gems item, until onPurchase fires. The result is
            // 100 + 500 = 600 premium, two Swap, infinite lives and nothing left deferred; the
            // store dialog is expected to be gone.
            Assert.Equal(3, TapRewards(() => bought));
            Assert.True(store == null);
            Assert.Equal(600, premium.total);
            Assert.Equal(2, Inventory.instance.GetCurrency(CurrencyType.Swap).total);
            Assert.True(lives.hasInfiniteLives);
            Assert.Equal(0, premium.deferredAdjustments);
        }

        [Fact]
        public void Store_PackBoughtWithPremiumIsGrantedAndPaid_OneTimePackLeavesTheStore()
        {
            Begin();
            TestSupport.Saves();
            Store();
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
            // packs keeps StoreData's order, so packs[1] is swaps, costing 40.
            var packs = Main.instance.storeSettings.storeData.packs;

            bool given = false;
            // Purchase grants at once: 100 - 40 = 60 premium and 3 Swap. It also marks the
            // one-time pack bought, and the totals are in the save.
            packs[1].Purchase(() => given = true);
            Assert.True(given);
            Assert.Equal(60, premium.total);
            Assert.Equal(3, Inventory.instance.GetCurrency(CurrencyType.Swap).total);
            Assert.True(packs[1].isPurchased);
            var saved = Saved("inventory", new Inventory());
            Assert.Equal(60, saved.GetCurrency(CurrencyType.Premium).total);
            Assert.Equal(3, saved.GetCurrency(CurrencyType.Swap).total);

            // The store leaves out the bought one-time pack; a pack too dear opens the premium store.
            var store = DialogManager.ShowDialog<StoreDisplay>();
            Engine.Run(2);
            var displays = store.GetComponentsInChildren<StorePackDisplay>();
            // With swaps gone, displays[1] is destroys. At 1000 against 60 premium it opens a
            // second StoreDisplay holding only the billed gems pack, and nothing is spent or
            // given.
            Assert.Equal(2, displays.Length);
            displays[1].HandleBuyPressed();
            Engine.Run(2);
            var premiumStore = Object.FindObjectsOfType<StoreDisplay>().Single(x => x != store);
            Assert.Single(premiumStore.GetComponentsInChildren<StorePackDisplay>());
            Assert.Equal(0, Inventory.instance.GetCurrency(CurrencyType.Destroy).total);
            Assert.Equal(60, premium.total);

            // With no lives left, the lives store offers the packs with infinite lives.
            var lives = DialogManager.ShowDialog<LivesStoreDisplay>();
            Engine.Run(2);
            // Only gems holds infinite lives; the regeneration text shows a full 60 s interval as
            // 1:00.
            Assert.Single(lives.GetComponentsInChildren<StorePackDisplay>());
            Assert.Equal("1:00", lives.GetComponentsInChildren<TextMeshProUGUI>().First(x => x.name == "Regen").text);
        }

        // ---- 6. Daily reward ----

        [Fact]
        public void DailyReward_ClaimsThroughTheServerAndGrantsTheDaysPack()
        {
            Begin();
            TestSupport.Saves();
            Store();
            // Two days of rewards: day 1 gives 10 premium and one powerup, day 2 gives 20 premium.
            Content("store/dailyRewards.json", "{\"_dailyRewards\":[" +
                "{\"_id\":\"day1\",\"_rowCounts\":[],\"_storeItems\":[{\"_type\":\"PremiumCurrencyItem\",\"_json\":\"{\\\"_number\\\":10}\"},{\"_type\":\"PowerupItem\",\"_json\":\"{\\\"_powerupType\\\":12,\\\"_number\\\":1}\"}]}," +
                "{\"_id\":\"day2\",\"_rowCounts\":[],\"_storeItems\":[{\"_type\":\"PremiumCurrencyItem\",\"_json\":\"{\\\"_number\\\":20}\"}]}]}");
            TestSupport.Set(_main, "_dailyRewardSettings", ServicesScene.Asset<DailyRewardSettings>("{\"_dailyRewardDataContentPath\":\"store/dailyRewards.json\"}"));
            // The day title pattern Day {0} is filled with each day's number.
            TestSupport.Set(Main.instance.localizationSettings, "_dailyRewardLocalizationSettings", ServicesScene.Asset<DailyRewardLocalizationSettings>("{\"dailyRewardDayX\":{\"_key\":\"Day {0}\"}}"));
            // Each slot has claimed and unclaimed backgrounds, a today tag and a checkmark, as
            // children named after their fields, so the test can find the tag by name.
            var slot = Prefab<DailyRewardSlot>((d, t) =>
            {
                foreach (var part in new[] { "_backgroundClaimed", "_backgroundUnclaimed", "_todayTag", "_checkmark" })
                    TestSupport.Set(d, part, Child(t, part));
                TestSupport.Set(d, "_title", Node<TextMeshProUGUI>(t, "Title"));
                TestSupport.Set(d, "_icon", Node<Image>(t, "Icon"));
                TestSupport.Set(d, "_amount", Node<TextMeshProUGUI>(t, "Amount"));
            });
            Dialogs(Prefab<DailyRewardDialog>((d, t) =>
            {
                TestSupport.Set(d, "_dailyRewardSlotPrefab", slot);
                TestSupport.Set(d, "_dailyRewardContainer", Child(t, "Slots"));
            }));
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);

            ServicesScene.WithServer(server =>
            {
                // Backend settings point at the local server's URL, and the session must start
                // before any claim goes to the server.
                TestSupport.Set(_main, "_backendSettings", BackendTestBase.Settings(server.Url, "secret"));
                bool started = false;
                Main.instance.backendManager.StartSession(manifest => started = true, () => { }, error => { });
                Assert.True(Pump(() => started));

                // Not on the first session.
                DailyRewardManager.instance.TryClaimDailyReward();
                // No dialog within 300 ms counts as the claim being refused.
                Assert.False(Pump(() => Object.FindObjectOfType<DailyRewardDialog>() != null, 300));

                // Two sessions end the first session, as in the progress test, so the claim may go
                // ahead.
                PlayerProgress.instance.IncrementSession();
                PlayerProgress.instance.IncrementSession();
                DailyRewardManager.instance.TryClaimDailyReward();
                Assert.True(Pump(() => Object.FindObjectOfType<DailyRewardDialog>() != null));
                var dialog = Object.FindObjectOfType<DailyRewardDialog>();
                var slots = dialog.GetComponentsInChildren<DailyRewardSlot>();
                Assert.Equal(new[] { "Day 1", "Day 2" }, slots.Select(x => x.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Title").text));
                // Day 1 is today, so only its slot shows the tag.
                Assert.True(slots[0].transform.Find("_todayTag").gameObject.activeSelf);
                Assert.False(slots[1].transform.Find("_todayTag").gameObject.activeSelf);

                // Claiming gives day 1's two items, one reward dialog each: 100 + 10 = 110 premium
                // and one Upgrade.
                dialog.HandleClaimPressed();
                Assert.Equal(2, TapRewards(() => premium.total == 110 && Inventory.instance.GetCurrency(CurrencyType.Upgrade).total == 1));

                // One claim a day.
                DailyRewardManager.instance.TryClaimDailyReward();
                // The refused second claim shows no dialog within 500 ms and leaves premium at
                // 110.
                Assert.False(Pump(() => Object.FindObjectOfType<DailyRewardDialog>() != null, 500));
                Assert.Equal(110, premium.total);
            });
        }

        // ---- 7. Repeaters ----

        /// <summary>The roost scene: a coin pool, the wallet the coins fly to, and the world's repeater display.</summary>
        static RoostRepeaterDisplay RepeaterDisplay(World world)
        {
            // The coins that fly to the wallet come from a pool of 3 copies of the BarfReward
            // prefab, each with an Icon child.
            new GameObject("Pooler").AddComponent<GameObjectPooler>();
            var coin = Engine.CreatePrefab("BarfReward");
            new GameObject("Icon").transform.SetParent(coin.transform, false);
            GameObjectPooler.instance.CreatePool("POOL_BarfReward", coin, 3);
            // The wallet's premium count text and collection target are private fields; the target
            // sits at y -1000.
            var wallet = new GameObject("Wallet").AddComponent<WalletDisplay>();
            TestSupport.Set(wallet, "_premiumText", Node<TextMeshProUGUI>(wallet.transform, "Count"));
            var target = Node<Transform>(wallet.transform, "Target");
            target.position = new Vector3(0, -1000, 0);
            TestSupport.Set(wallet, "_premiumCollectionTarget", target);

            // The display's own Image is the reward fill that tests read through
            // GetComponent<Image>. The timer text sits on the timer Animator's object.
            var display = new GameObject("Repeater").AddComponent<RoostRepeaterDisplay>();
            var timer = Node<Animator>(display.transform, "Timer");
            TestSupport.Set(display, "_rewardFill", display.gameObject.AddComponent<Image>());
            TestSupport.Set(display, "_timerAnim", timer);
            TestSupport.Set(display, "_timerText", timer.gameObject.AddComponent<TextMeshProUGUI>());
            TestSupport.Set(display, "_rewardReadyAnim", Node<Animator>(display.transform, "Ready"));
            TestSupport.Set(display, "_qaButton", Child(display.transform, "QA"));
            TestSupport.Set(display, "_maxTimeBetweenRewards", 0.1f);
            // Coins start from the display itself. Initialize binds the world's repeater before
            // Show.
            display.SetCollectionSource(display.transform);
            display.Initialize(world);
            display.Show(true);
            return display;
        }

        [Fact]
        public void Repeater_AccruesItsTimedRewardAndResetsWhenCollected()
        {
            Begin();
            TestSupport.Saves();
            var w1 = Campaign.coreCampaign.worlds[0];
            var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
            var display = RepeaterDisplay(w1);
            bool readyToCollect = false, collected = false;
            display.onReadyToCollect = () => readyToCollect = true;
            display.onCollectionComplete = () => collected = true;

            // w1's repeater pays 3 premium every 60 s. After 30 simulated seconds the fill is
            // about half, and it becomes ready within the next 40 frames.
            Engine.frameTime = 1f;
            Engine.Run(30);
            Assert.InRange(display.GetComponent<Image>().fillAmount, 0.45f, 0.55f);
            Assert.False(readyToCollect);
            Assert.True(Engine.RunUntil(() => readyToCollect, 40));
            var state = w1.worldState.repeaterState;
            Assert.True(state.isReadyToCollect);

            // Collecting resets progress to 0 with 60 s to go. Coins then fly in finer 0.1 s
            // frames, and premium reaches 100 + 3 = 103, in the save as well.
            display.OnCollectPressed();
            Assert.Equal(0, state.progressPercentage);
            Assert.Equal(60, state.secondsRemaining);
            Engine.frameTime = 0.1f;
            Assert.True(Engine.RunUntil(() => collected, 600));
            Assert.Equal(103, premium.total);
            Assert.False(state.isReadyToCollect);
            Assert.Equal(103, Saved("inventory", new Inventory()).GetCurrency(CurrencyType.Premium).total);

            // Coins a frame apart, each reaching the wallet before the next one leaves, are all credited too.
            TestSupport.Set(display, "_rewardFlowEndTime", 0.3f);
            // Up to 700 frames of 0.1 s covers the 60 s interval; the second collection brings
            // premium to 106.
            Assert.True(Engine.RunUntil(() => state.isReadyToCollect, 700));
            collected = false;
            display.OnCollectPressed();
            Assert.True(Engine.RunUntil(() => collected, 600));
            Assert.Equal(106, premium.total);
        }

        [Fact]
        public void Repeater_ProgressIsSavedAndCatchesUpTheTimeTheGameWasClosed()
        {
            Begin();
            TestSupport.Saves();
            var state = Campaign.coreCampaign.worlds[0].worldState.repeaterState;
            // Saved 45 s ago, with 5 s of progress.
            state.UpdateTime(5);
            // Moving lastUpdateTime 45 s back makes the saved state look 45 s old.
            state.lastUpdateTime = TimeController.currentTimeStamp - 45;
            PersistentStore.instance.UpdateTrackedObject(PlayerProgress.instance);
            PersistentStore.instance.WriteAll();
            Saved("progress", new PlayerProgress());

            // The game starts again and loads its save.
            Engine.Reset();
            // As in the lives catch-up test, a fresh PlayerProgress is filled from save.dat
            // through a new persistence service.
            TestSupport.Set(typeof(PlayerProgress), "_instance", null);
            PlayerProgress.instance.Initialize();
            var local = new LocalPersistenceService(SavePath);
            local.ReadStore();
            PersistentStore.instance.Initialize(local);
            PersistentStore.instance.RegisterObject("progress", PlayerProgress.instance);
            PersistentStore.instance.ReadAll();

            // Building the display brings the catch-up: 5 + 45 = 50 s of 60, leaving about 10 s,
            // with 9 to 10 allowed for timing.
            var display = RepeaterDisplay(Campaign.coreCampaign.worlds[0]);
            state = Campaign.coreCampaign.worlds[0].worldState.repeaterState;
            Assert.InRange(state.secondsRemaining, 9, 10);
            Engine.frameTime = 1f;
            // Two more seconds give 52 of 60, a fill of about 0.87.
            Engine.Run(2);
            Assert.InRange(display.GetComponent<Image>().fillAmount, 0.85f, 0.9f);
        }
    }
}
