using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// What the backend tests share: a Main (as the scene holds it) whose BackendSettings point at a game server stand-in
    /// on 127.0.0.1 serving a content folder, a build-included content folder of its own, and the src singletons cleared.
    /// </summary>
    public abstract class BackendTestBase : IDisposable
    {
        /// <summary>
        /// The server and the client settings share this key; StartSession_WrongSignatureIsRefused
        /// swaps in another one and gets INVALID_SIGNATURE.
        /// </summary>
        protected const string Secret = "s3cret";
        protected readonly GameServer.Server server = new GameServer.Server();
        /// <summary>
        /// The folder the server serves from; WriteServerManifest writes manifest.json into it, and
        /// AutoConnect restarts the server on it.
        /// </summary>
        protected readonly string contentFolder;
        protected readonly Main main;
        /// <summary>
        /// Read through main on every use, so it follows whatever BackendManager main holds.
        /// </summary>
        protected BackendManager backend { get { return main.backendManager; } }

        protected BackendTestBase()
        {
            // Every path below sits under the folder Begin returns, including the content folder.
            string persistent = TestSupport.Begin();
            GameScene.Errors.Clear();
            Application.dataPath = Path.Combine(persistent, "Assets");
            Directory.CreateDirectory(Path.Combine(Application.dataPath, "Resources"));
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // Starts the build catalogue empty; IncludeInBuild appends one relative path per line
            // to it.
            File.WriteAllText(Path.Combine(Application.dataPath, "Resources", "streamingAssetsCatalogue.txt"), "");
            TestSupport.FreshProcess();

            contentFolder = Path.Combine(persistent, "server");
            Directory.CreateDirectory(contentFolder);
            // Port 0 is passed here; the test that restarts the server reads the port it got back
            // from server.Url.
            server.Start(0, contentFolder, Secret);

            main = WorldStage.MakeMain();
            // The settings are pushed into Main's private fields by name, so renaming those fields
            // breaks every test built on this base.
            GameScene.Set(main, "_backendSettings", Settings(server.Url, Secret), "_contentSettings", ScriptableObject.CreateInstance<ContentSettings>(),
                "_saveGameSettings", ScriptableObject.CreateInstance<SaveGameSettings>());
        }

        /// <summary>An assert that fails in a callback the game calls from a coroutine is only logged: any logged error fails the test.</summary>
        public void Dispose()
        {
            // The server is stopped first, so a failing Assert.Empty below still leaves no server
            // running.
            server.Stop();
            Assert.Empty(GameScene.Errors);
        }

        /// <summary>BackendSettings pointing at a game server stand-in with every route the client calls.</summary>
        public static BackendSettings Settings(string url, string secret)
        {
            var settings = ScriptableObject.CreateInstance<BackendSettings>();
            JsonUtility.FromJsonOverwrite("{\"_secondsBetweenConnectionPolling\":0.2,\"_defaultEnvironmentSettings\":{\"_serverURL\":\"" + url
                + "\",\"_contentServerBaseURL\":\"" + url + "/content\",\"_gameplayServicesRoute\":\"game\",\"_startSessionRoute\":\"startSession\""
                + ",\"_saveGameRoute\":\"saveGame\",\"_loadGameRoute\":\"loadGame\",\"_claimDailyRewardRoute\":\"claimDailyReward\""
                + ",\"_updateClaimedCreditsRoute\":\"updateClaimedCredits\",\"_addPlatformRoute\":\"addPlatform\",\"_checkContentRoute\":\"checkContent\""
                + ",\"_socialServicesRoute\":\"social\",\"_getUIDsRoute\":\"getUIDs\",\"_setScoreRoute\":\"setScore\",\"_getScoresRoute\":\"getScores\""
                + ",\"_secretKey\":\"" + secret + "\"},\"_environmentSettingsEntries\":[{\"name\":\"UNKNOWN\",\"settings\":{\"_useETagToVerifyChecksum\":true}}]"
                + ",\"_currentEnvironment\":\"UNKNOWN\"}", settings);
            return settings;
        }

        /// <summary>Runs frames until done; the background writes run on pool threads, so frames keep near real time.</summary>
        protected static void Wait(Func<bool> done)
        {
            // The clock spans the whole wait, so the 10-second limit covers all frames together.
            // If done is already true, no frame runs.
            var clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                Engine.Frame();
                // Sleeping 1 ms lets pool-thread work advance between frames.
                Thread.Sleep(1);
            }
        }

        /// <summary>The server's content manifest: baked game data and bundles with their timestamps.</summary>
        protected void WriteServerManifest(int bakedTimestamp, params (string name, int timestamp)[] bundles)
        {
            // Names and paths go in unescaped, so they must not hold quotes or backslashes. For
            // example, WriteServerManifest(5, ("localization", 3)) gives bakedGameData.txt at
            // timestamp 5 and one bundle, path "bundles/localization", at timestamp 3, which
            // StartSession_GetsUid... checks.
            File.WriteAllText(Path.Combine(contentFolder, "manifest.json"), "{\"bakedGameDataInfo\":{\"path\":\"bakedGameData.txt\",\"timestamp\":" + bakedTimestamp
                + "},\"bundlesInfo\":[" + string.Join(",", bundles.Select(b => "{\"bundleName\":\"" + b.name + "\",\"path\":\"bundles/" + b.name + "\",\"timestamp\":" + b.timestamp + "}")) + "]}");
        }

        /// <summary>A file the build includes (StreamingAssets, listed in the catalogue).</summary>
        protected static void IncludeInBuild(string relativePath, string text)
        {
            string path = Path.Combine(Application.streamingAssetsPath, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // Calling this twice with the same path lists it twice in the catalogue.
            File.AppendAllText(Path.Combine(Application.dataPath, "Resources", "streamingAssetsCatalogue.txt"), relativePath + "\n");
        }

        protected ContentManifest StartSession(BackendUserIdentifier identifier = null)
        {
            ContentManifest manifest = null;
            string error = null;
            // All three outcomes end the wait; needsUpgrade is turned into an error string so the
            // assert below reports it.
            backend.StartSession(m => manifest = m, () => error = "needsUpgrade", e => error = e, identifier);
            Wait(() => manifest != null || error != null);
            Assert.Null(error);
            return manifest;
        }

        protected string ServerSave()
        {
            string data = null;
            // A failed load gives "error: " plus the message, so the wait still ends. A player
            // with no save gives "".
            backend.LoadGame(d => data = d, e => data = "error: " + e);
            Wait(() => data != null);
            return data;
        }

        protected string savePath { get { return main.saveGameSettings.saveGameFullPath; } }

        /// <summary>The JSON of a save (header read, GZip undone); "" while there is none or it can't be read (yet).</summary>
        internal static string SaveJson(string saved)
        {
            SaveFormat format;
            // Decompress replaces saved with the JSON only when it succeeds. The null callback
            // means nothing is reported on failure, which just yields "".
            return !string.IsNullOrEmpty(saved) && JSONCompressor.Decompress(out format, ref saved, null) ? saved : "";
        }

        /// <summary>Waits until the background writes (pool thread, then the backend queue) reached the server.</summary>
        protected void WaitForServerSave(Func<string, bool> saved)
        {
            var clock = Stopwatch.StartNew();
            // This loop runs no frames of its own; each ServerSave call runs frames while it waits
            // for its answer. This lets the pool-thread write and then the backend queue finish
            // before the server copy is read.
            while (!saved(SaveJson(ServerSave())))
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                Thread.Sleep(10);
            }
        }

        protected void WaitForLocalSave(Func<string, bool> saved)
        {
            // A missing save file is passed to SaveJson as "", which the predicate sees as "".
            Wait(() => saved(SaveJson(File.Exists(savePath) ? File.ReadAllText(savePath) : "")));
        }
    }

    public class BackendTests : BackendTestBase
    {
        // ---- Job 1: start a session ----

        [Fact]
        public void StartSession_GetsUidAndSessionKeyAndTheContentManifest()
        {
            WriteServerManifest(5, ("localization", 3));
            string retrieved = null;
            // Subscribed before the session starts so the event is not missed.
            backend.OnUIDRetrieved += uid => retrieved = uid;

            var manifest = StartSession();

            Assert.True(backend.isAlive);
            Assert.False(string.IsNullOrEmpty(retrieved));
            Assert.Equal(retrieved, backend.uid);
            Assert.Equal(5, manifest.bakedGameData.timestamp);
            Assert.Equal("bundles/localization", manifest.bundles.Single(b => b.bundleName == "localization").path);
            // An empty answer rather than "error: …" shows the player routes accept the new
            // session key.
            Assert.Equal("", ServerSave()); // the session key opens the player routes
        }

        [Fact]
        public void StartSession_WrongSignatureIsRefused()
        {
            // Replaces the settings after construction, so only this test signs with the wrong
            // key.
            TestSupport.Set(main, "_backendSettings", Settings(server.Url, "not-the-secret"));
            string error = null;
            backend.StartSession(m => error = "started", () => error = "needsUpgrade", e => error = e);
            Wait(() => error != null);

            Assert.Equal("INVALID_SIGNATURE", error);
            Assert.False(backend.isAlive);
            Assert.False(backend.isUIDRetrieved);
        }

        [Fact]
        public void StartSession_NeedsUpgradeReachesTheUpdateCallback()
        {
            // A minimum version above the client's version makes the server ask for an upgrade.
            server.MinClientVersion = "99.0";
            var answers = new List<string>();
            backend.StartSession(m => answers.Add("manifest"), () => answers.Add("needsUpgrade"), answers.Add);
            // The wait stops at the first answer, so the check shows that answer was needsUpgrade
            // and nothing came before it.
            Wait(() => answers.Count > 0);
            Assert.Equal(new[] { "needsUpgrade" }, answers);
        }

        [Fact]
        public void NeedsRefresh_StartsANewSessionForTheSamePlayerAndRetries()
        {
            // A Facebook identifier lets the refreshed session map back to the same player, which
            // the uid check below relies on.
            StartSession(BackendUserIdentifier.FromFacebook("fb-1"));
            string uid = backend.uid;
            server.ExpireSessions();

            bool saved = false;
            // This request hits the expired session; it only succeeds if the backend starts a new
            // session and retries.
            backend.SaveGame("after refresh", () => saved = true, e => Assert.Fail(e));
            Wait(() => saved);

            Assert.Equal(uid, backend.uid);
            Assert.Equal("after refresh", ServerSave());
        }

        // ---- Job 2: save and load ----

        /// <summary>Reads both services into a fresh store holding fresh PlayerProgress and Inventory, as Main.LoadPlayerProgress does.</summary>
        (PlayerProgress progress, Inventory inventory, LocalPersistenceService local, BackendPersistenceService remote) LoadStore()
        {
            // New service objects each time, so whatever is read comes from the save file and the
            // server, not from earlier objects.
            var local = new LocalPersistenceService(savePath);
            var remote = new BackendPersistenceService();
            bool read = false;
            // The local read is given no success callback; only the remote read's completion is
            // awaited.
            local.ReadStore(null, (t, m) => Assert.Fail(m));
            remote.ReadStore(() => read = true, (t, m) => Assert.Fail(m));
            Wait(() => read);

            // Clearing the singletons makes .instance below create fresh objects, so nothing
            // carries over from before the load.
            TestSupport.Set(typeof(PlayerProgress), "_instance", null);
            TestSupport.Set(typeof(Inventory), "_instance", null);
            PersistentStore.instance.Initialize(local, remote);
            PersistentStore.instance.RegisterObject("progress", PlayerProgress.instance);
            PersistentStore.instance.RegisterObject("inventory", Inventory.instance);
            // Must run after both objects are registered: it fills them from the entries stored
            // under "progress" and "inventory".
            PersistentStore.instance.ReadAll();
            return (PlayerProgress.instance, Inventory.instance, local, remote);
        }

        [Fact]
        public void SaveAndLoad_AFreshStoreReadsProgressAndInventoryBack()
        {
            // The quote and backslash make sure escaping survives the round trip through the save
            // JSON.
            const string Email = "pl\"ayer\\@example.org";
            StartSession();
            var store = LoadStore();
            store.progress.userEmailAddress = Email;
            store.progress.IncrementSession();
            // Two sessions, so isFirstSession is false on any correctly loaded copy.
            store.progress.IncrementSession();
            store.inventory.GetCurrency(CurrencyType.Premium).AdjustTo(250);
            PersistentStore.instance.UpdateAll();
            // UpdateAll copies the registered objects into the store first; WriteAll then writes
            // it to both services, and both copies are awaited below.
            PersistentStore.instance.WriteAll();
            WaitForServerSave(json => json.Contains("example.org"));
            WaitForLocalSave(json => json.Contains("example.org"));
            Assert.StartsWith("GZ0001", File.ReadAllText(savePath)); // the save format's header; EconomyTests checks its short keys

            // The first pass loads with the local file present; the second deletes it, so only the
            // server copy can give the same values.
            foreach (bool fromServerOnly in new[] { false, true })
            {
                if (fromServerOnly) File.Delete(savePath); // a new device: the server copy alone
                var loaded = LoadStore();
                Assert.Equal(Email, loaded.progress.userEmailAddress);
                Assert.False(loaded.progress.isFirstSession);
                Assert.Equal(250, loaded.inventory.GetCurrency(CurrencyType.Premium).total);
            }
        }

        [Fact]
        public void SaveAndLoad_NewestEntryOfEachKeyWins()
        {
            StartSession();
            var store = LoadStore();
            // The store is set up again with one service only, so each write reaches just that
            // service and carries only obj's entry.
            Action<IPersistenceService, object, string> write = (service, obj, key) =>
            {
                PersistentStore.instance.Initialize(service);
                PersistentStore.instance.RegisterObject("progress", store.progress);
                PersistentStore.instance.RegisterObject("inventory", store.inventory);
                PersistentStore.instance.UpdateTrackedObject(obj);
                PersistentStore.instance.WriteAll();
                if (service is LocalPersistenceService) WaitForLocalSave(json => json.Contains(key));
                else WaitForServerSave(json => json.Contains(key));
            };
            var premium = store.inventory.GetCurrency(CurrencyType.Premium);

            // Trace: progress goes first to local ("old local") and later to the server ("new on
            // server"). Inventory goes first to the server (20) and later to local (30). A correct
            // merge therefore takes progress from the server and inventory from local.
            store.progress.userEmailAddress = "old local";
            write(store.local, store.progress, "old local");
            store.progress.userEmailAddress = "new on server";
            premium.AdjustTo(20);
            write(store.remote, store.progress, "new on server");
            write(store.remote, store.inventory, "inventory");
            premium.AdjustTo(30);
            write(store.local, store.inventory, "inventory");

            var loaded = LoadStore();
            Assert.Equal("new on server", loaded.progress.userEmailAddress);
            Assert.Equal(30, loaded.inventory.GetCurrency(CurrencyType.Premium).total);
        }

        [Fact]
        public void ResetProgress_EmptiesTheLocalAndServerSaves()
        {
            StartSession();
            var store = LoadStore();
            store.progress.userEmailAddress = "player@example.org";
            PersistentStore.instance.UpdateAll();
            PersistentStore.instance.WriteAll();
            WaitForServerSave(json => json.Contains("progress"));
            WaitForLocalSave(json => json.Contains("progress"));

            bool deleted = false;
            // Only the server delete's completion is awaited; the local result is checked through
            // the file next.
            store.local.DeleteStore(null, e => Assert.Fail(e));
            store.remote.DeleteStore(() => deleted = true, e => Assert.Fail(e));
            Wait(() => deleted);
            // The local file stays but holds a save without the progress entry, hence the check
            // that it is not empty.
            WaitForLocalSave(json => json != "" && !json.Contains("progress"));

            Assert.DoesNotContain("progress", SaveJson(ServerSave()));
            // With no progress entry, a fresh load leaves the email at its empty default.
            Assert.Equal(string.Empty, LoadStore().progress.userEmailAddress);
        }

        // ---- Save format ----

        [Fact]
        public void SaveFormat_AnUncompressedVersion0SaveWithFieldNamesStillLoads()
        {
            // A "0000" header followed by plain JSON with the long field names (_entries, _ticks,
            // _key, _data), where _data holds the progress JSON as a string.
            File.WriteAllText(savePath, "0000{\"_entries\":[{\"_ticks\":1,\"_key\":\"progress\",\"_data\":\"{\\\"userEmailAddress\\\":\\\"old@example.org\\\"}\"}]}");
            StartSession();

            Assert.Equal("old@example.org", LoadStore().progress.userEmailAddress);
        }

        /// <summary>
        /// The first two saves fail on the compression part (unknown prefix, payload not base64);
        /// the third decompresses but carries a data version the reader rejects.
        /// </summary>
        [Theory]
        [InlineData("ZZ0001{}", LoadError.InvalidCompressionFormat)]
        [InlineData("GZ0001not base64!", LoadError.InvalidCompressionFormat)]
        [InlineData("GZ0002H4sIAAAAAAAAA6uuBQBDv6ajAgAAAA==", LoadError.InvalidDataVersion)]
        public void SaveFormat_UnreadableSavesAreReported(string saved, LoadError expected)
        {
            SaveFormat format;
            LoadError? error = null;
            // The callback receives the LoadError type; the message is ignored here.
            Assert.False(JSONCompressor.Decompress(out format, ref saved, (t, m) => error = t));
            Assert.Equal(expected, error);
        }

        // ---- Job 3: connection ----

        [Fact]
        public void ServerDown_RequestsAnswerTimeoutAndTheBackendIsDead()
        {
            StartSession();
            // The session was live before this, so the failure below comes from losing the server,
            // not from a missing session.
            server.Stop();

            string error = null;
            backend.SaveGame("x", () => error = "saved", e => error = e);
            Wait(() => error != null);
            Assert.False(backend.isAlive);
            Assert.NotEqual("saved", error);

            LoadError? loadError = null;
            string message = null;
            // A new service is built after the server is down; its success callback fails the
            // test.
            new BackendPersistenceService().ReadStore(() => Assert.Fail("read"), (t, m) => { loadError = t; message = m; });
            Wait(() => loadError != null);
            Assert.Equal(LoadError.ServiceException, loadError);
            Assert.Equal("TIMEOUT", message);
        }

        [Fact]
        public void NetworkLost_ConnectionTesterMarksTheBackendDead()
        {
            StartSession();
            new GameObject("ConnectionTester").AddComponent<ConnectionTester>();
            // The tester first runs with the network reachable, and the backend stays alive.
            Engine.Run(2);
            Assert.True(backend.isAlive);

            Application.internetReachability = NetworkReachability.NotReachable;
            Wait(() => !backend.isAlive);
        }

        [Fact]
        public void AutoConnect_PollsUntilTheServerIsBackThenUploadsTheStore()
        {
            // Taken before stopping because the settings hold server.Url, so the restart must
            // reuse the same port.
            int port = new Uri(server.Url).Port;
            server.Stop();
            var remote = new BackendPersistenceService();
            PlayerProgress.instance.userEmailAddress = "played offline";
            // Queued while offline; the final wait shows it is uploaded once the connection comes
            // back.
            remote.UpdateObject("progress", PlayerProgress.instance);

            backend.autoConnect = true;
            Engine.Run(60);
            // Polling while the server is down must leave the backend dead.
            Assert.False(backend.isAlive);

            server.Start(port, contentFolder, Secret);
            Wait(() => backend.isAlive);
            Assert.True(backend.isUIDRetrieved);
            WaitForServerSave(json => json.Contains("played offline"));
        }

        // ---- Job 5: server features ----

        [Fact]
        public void Credits_AreQueuedIntoProgressAndClaimedIdsSentBack()
        {
            StartSession();
            int id = server.AddCredit(backend.uid, "A gift", "{\"coins\":100}");
            // A server round trip (here the load) brings the pending credit into PlayerProgress's
            // _credits set.
            ServerSave();
            var queued = TestSupport.Get<HashSet<BackendCredit>>(PlayerProgress.instance, "_credits");
            Assert.Equal(100, queued.Single(c => c.id == id).creditItems.coins);

            // Given before a restart but not yet reported (the saved claimed ids): consuming reports it and drops it.
            TestSupport.Get<List<int>>(PlayerProgress.instance, "_claimedCreditIds").Add(id);
            // The store is set up with no services and only progress registered, so ConsumeCredits
            // runs against it alone.
            PersistentStore.instance.Initialize();
            PersistentStore.instance.RegisterObject("progress", PlayerProgress.instance);
            bool done = false;
            PlayerProgress.instance.ConsumeCredits(() => done = true);
            Wait(() => done);
            // Once reported, the id is removed from the claimed list.
            Assert.Empty(TestSupport.Get<List<int>>(PlayerProgress.instance, "_claimedCreditIds"));

            ServerSave();
            // Another round trip shows the server dropped the claimed credit.
            Assert.Empty(TestSupport.Get<HashSet<BackendCredit>>(PlayerProgress.instance, "_credits"));
        }

        [Fact]
        public void Leaderboard_ScoresSetAndReadBackWithFriends()
        {
            // The campaign must be in the build for the level reference below to resolve; it has
            // no worlds.
            IncludeInBuild("campaigns/core.json", "{\"_name\":\"core\",\"_worldIdentifiers\":[]}");
            var level = JsonUtility.FromJson<LevelReference>("{\"_levelIndex\":4,\"_worldReference\":{\"_worldIndex\":1,\"_campaignReference\":{\"_campaignType\":0}}}");
            var leaderboards = LeaderboardManager.instance.leaderboardProvider;
            Action<int> submit = score =>
            {
                bool done = false;
                leaderboards.SubmitScoreForLevel(level, score, () => done = true, e => Assert.Fail(e));
                Wait(() => done);
            };

            // The friend scores 90 under a Facebook identity; the session after it is another
            // player, who scores 77.
            StartSession(BackendUserIdentifier.FromFacebook("fb-friend"));
            string friend = backend.uid;
            submit(90);
            StartSession();
            submit(77);

            LevelLeaderboard board = null;
            leaderboards.GetLeaderboardForLevel(level, new[] { "fb-friend" }, b => board = b, e => Assert.Fail(e));
            Wait(() => board != null);
            Assert.Equal(77, board.scores[backend.uid]);
            Assert.Equal(90, board.scores[friend]);
            Assert.Equal(friend, board.uidsByPlatformID["fb-friend"]);
            // Exactly two entries: the two players, keyed by uid, with fb-friend mapped to the
            // friend's uid.
            Assert.Equal(2, board.scores.Count);
        }

        [Fact]
        public void LinkFacebook_LogInLinksTheAccount_ALinkPassesTheServersAnswerOn()
        {
            // FB is static, so the finally block clears it again for the tests that follow.
            Facebook.Unity.FB.logInUserId = "fb-9";
            try
            {
                StartSession();
                string uid = backend.uid;
                FacebookService.instance.isUserApproved = true;
                bool linked = false;
                FacebookService.instance.LogIn(() => linked = true, e => Assert.Fail(e));
                Wait(() => linked);

                StartSession(BackendUserIdentifier.FromFacebook("fb-9"));
                // A session started with the linked Facebook id returns the uid LogIn linked.
                Assert.Equal(uid, backend.uid);

                // Another device's player links the same Facebook account: the server's answer (confirm first, with the other save) is passed on.
                bool saved = false;
                backend.SaveGame("fb-9's save", () => saved = true, e => Assert.Fail(e));
                Wait(() => saved);
                // With persistentDataPath moved, the next session gets a different uid, as the
                // NotEqual check confirms.
                Application.persistentDataPath = Path.Combine(Application.persistentDataPath, "other-device");
                StartSession();
                Assert.NotEqual(uid, backend.uid);
                bool? needsConfirmation = null;
                string other = null;
                backend.LinkFacebook("fb-9", (n, o) => { needsConfirmation = n; other = o; }, e => Assert.Fail(e));
                Wait(() => needsConfirmation != null);
                // The account is already linked to another player, so the server asks for
                // confirmation and passes that player's save.
                Assert.True(needsConfirmation);
                Assert.Equal("fb-9's save", other);
            }
            finally
            {
                Facebook.Unity.FB.logInUserId = null;
                Facebook.Unity.AccessToken.CurrentAccessToken = null;
            }
        }
    }
}
