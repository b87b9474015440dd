using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LitJson;
using SoltaVex.Core;
using SoltaVex.Services.Localization;
using SoltaVex.Services.Mentor;
using SoltaVex.Services.VideoAds;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The scene objects the services hang on, set up as the Main scene holds them.</summary>
    internal static class ServicesScene
    {
        /// <summary>The Main a scene holds (WorldStage.MakeMain) with its splash screen and ad texts, enabled (OnEnable sets Main.instance)
        /// and then put aside, so its Start (the launch, another job) does not run here.</summary>
        public static Main NewMain(BackendSettings backendSettings = null)
        {
            var splash = new GameObject("Splash").AddComponent<SplashScreen>();
            splash.gameObject.SetActive(false);
            var main = WorldStage.MakeMain();
            GameScene.Set(main, "_splashScreen", splash, "_backendSettings", backendSettings);
            TestSupport.Set(main.localizationSettings, "_adLocalizationSettings", Asset<AdLocalizationSettings>(
                "{\"adWatchComplete\":{\"_key\":\"ad.complete\"},\"adWatchFailed\":{\"_key\":\"ad.failed\"}}"));
            main.gameObject.SetActive(true);
            main.gameObject.SetActive(false);
            return main;
        }

        public static T Asset<T>(string json) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(json, asset);
            return asset;
        }

        public static object Call(object target, string method, params object[] args)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>Presses a simple dialog's first option.</summary>
        public static void PressOption(SimpleDialog dialog)
        {
            foreach (var button in dialog.GetComponentsInChildren<Button>())
                if (button.gameObject.activeSelf) { button.onClick.Invoke(); return; }
            throw new InvalidOperationException("no option");
        }

        /// <summary>Runs a game server stand-in (serving an empty content folder) while run runs.</summary>
        public static void WithServer(Action<GameServer.Server> run)
        {
            var server = new GameServer.Server();
            string content = Path.Combine(Application.persistentDataPath, "server");
            Directory.CreateDirectory(content);
            server.Start(0, content, "secret");
            try { run(server); }
            finally { server.Stop(); }
        }

        /// <summary>Collects the events Mentor's logger sends (it writes each to the log, there being no analytics
        /// server) while run runs.</summary>
        public static void CaptureMentorEvents(Action<List<JsonData>> run)
        {
            var events = new List<JsonData>();
            Application.LogCallback capture = (message, stack, type) =>
            {
                if (message.StartsWith("[Mentor] ")) events.Add(JsonMapper.ToObject(message.Substring(9)));
            };
            Application.logMessageReceived += capture;
            try { run(events); }
            finally { Application.logMessageReceived -= capture; }
        }
    }

    public class ServicesTests
    {
        static string WriteLocalizationBundle(string root, string text)
        {
            string dir = Path.Combine(root, "bundles", "localization");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "LocalizationMetaData.json"),
                "{\"$type\":\"SoltaVex.Services.Localization.LocalizationMetaData\",\"_languages\":[\"english\"]}");
            File.WriteAllText(Path.Combine(dir, "english.json"),
                "{\"$type\":\"SoltaVex.Services.Localization.LocalizationLibrary\",\"_keys\":[\"greeting\",\"level\"],\"_values\":[\"" + text + "\",\"Level {0}-{1}\"]}");
            return dir;
        }

        static LocalizableString Key(string key)
        {
            var s = new LocalizableString();
            TestSupport.Set(s, "_key", key);
            return s;
        }

        // Job 1: Main loads the "english" library from the localization bundle; the labels and strings show it,
        // and a library loaded later (an updated bundle) changes them.
        [Fact]
        public void Localization_MainLoadsLibraryFromBundle_LaterLibraryChangesLabels()
        {
            string root = TestSupport.Begin();
            TestSupport.FreshProcess();
            string bundle = WriteLocalizationBundle(root, "Hello");
            ContentManager.instance.WriteContentManifest(ContentManifestType.Local, new ContentManifest(null,
                new[] { new ContentManifest.BundleInfo { bundleName = "localization", path = bundle, timestamp = 1 } }));

            var labelObject = new GameObject("Label");
            labelObject.SetActive(false);
            var tmp = labelObject.AddComponent<TextMeshProUGUI>();
            TestSupport.Set(labelObject.AddComponent<LocalizedTextMeshProUGUI>(), "_stringReference", Key("greeting"));
            labelObject.SetActive(true);
            Assert.Equal("greeting", (string)Key("greeting"));   // no library yet: the key

            var main = ServicesScene.NewMain();
            ServicesScene.Call(main, "InitializeCoreServices");
            Engine.Frame();
            Assert.Equal("Hello", tmp.text);
            Assert.Equal("Level 2-5", Key("level").FormatLocalized(2, 5));
            Assert.Equal("missing.key", (string)Key("missing.key"));

            WriteLocalizationBundle(root, "Welcome back");
            ServicesScene.Call(main, "LoadLocalizationFromLocalizationBundle", "english");
            Assert.Equal("Welcome back", tmp.text);
            Assert.Equal("Welcome back", (string)Key("greeting"));
        }

        // Job 2: MentorManager starts Mentor; events wait until the backend session brings the uid, then go out with
        // it; pause and resume end and begin the session.
        [Fact]
        public void Analytics_EventsHeldUntilUID_PauseAndResumeSendSessionEvents()
        {
            TestSupport.Begin();
            TestSupport.FreshProcess();
            ServicesScene.WithServer(server => ServicesScene.CaptureMentorEvents(events =>
            {
                var main = ServicesScene.NewMain(BackendTestBase.Settings(server.Url, "secret"));
                new GameObject("MentorManager").AddComponent<MentorManager>();
                MentorManager.instance.SendActionEvent("tap_play");
                Assert.Empty(events);

                string answer = null;
                main.backendManager.StartSession(m => answer = "started", null, e => answer = e);
                Assert.True(Engine.RunUntil(() => answer != null, 1200));
                Assert.Equal("started", answer);
                string uid = main.backendManager.uid;
                Assert.False(string.IsNullOrEmpty(uid));
                Assert.Equal(new[] { "sessionBegin", "action" }, events.ConvertAll(e => (string)e["event"]));
                Assert.All(events, e => Assert.Equal(uid, (string)e["user"]["id"]));
                Assert.Equal("tap_play", (string)events[1]["data"]["name"]);

                events.Clear();
                main.gameObject.SetActive(true);   // in the foreground; no frame runs, so no launch
                Engine.SendMessageToAll("OnApplicationPause", true);
                Engine.SendMessageToAll("OnApplicationPause", true);
                Engine.SendMessageToAll("OnApplicationPause", false);
                Assert.Equal(new[] { "sessionEnd", "sessionBegin" }, events.ConvertAll(e => (string)e["event"]));
                Assert.Equal("appPaused", (string)events[0]["data"]["reason"]);
                Assert.Equal(uid, (string)events[1]["user"]["id"]);
            }));
        }

        static SimpleDialog OpenDialog()
        {
            return UnityEngine.Object.FindObjectOfType<SimpleDialog>();
        }

        // Job 3: a rewarded ad played to the end shows the "watched" dialog, whose OK runs onWatched; a skipped ad
        // cancels at once; a failed one (or none ready) shows the "failed" dialog, whose OK cancels. The native
        // blocker is up while the ad plays and down after.
        [Fact]
        public void RewardedAd_WatchedSkippedFailed_BlockerPushedAndPopped()
        {
            TestSupport.Begin();
            TestSupport.FreshProcess();
            ServicesScene.NewMain();
            var holder = WorldStage.Dialogs(new[] { typeof(NativeBlocker), typeof(SimpleDialog) }).matchHeight;
            AdManager.Initialize();
            int watched = 0, cancelled = 0;

            Assert.False(AdManager.IsAdReady());
            Advertisement.readyAd = ShowResult.Finished;
            Assert.True(AdManager.IsAdReady());
            AdManager.ShowAd(() => watched++, () => cancelled++);
            Assert.NotNull(holder.GetComponentInChildren<NativeBlocker>(true));
            Engine.Frame();
            Assert.Null(UnityEngine.Object.FindObjectOfType<NativeBlocker>());
            var dialog = OpenDialog();
            Assert.Equal("ad.complete", TestSupport.Get<TextMeshProUGUI>(dialog, "_message").text);
            Assert.Equal(0, watched);
            ServicesScene.PressOption(dialog);
            Engine.Frame();
            Assert.Equal(1, watched);
            Assert.Null(OpenDialog());

            Advertisement.readyAd = ShowResult.Skipped;
            AdManager.ShowAd(() => watched++, () => cancelled++);
            Assert.Equal(1, cancelled);
            Engine.Frame();
            Assert.Null(OpenDialog());

            AdManager.ShowAd(() => watched++, () => cancelled++);   // no ad ready: fails
            Engine.Frame();
            Assert.Equal("ad.failed", TestSupport.Get<TextMeshProUGUI>(OpenDialog(), "_message").text);
            ServicesScene.PressOption(OpenDialog());
            Engine.Frame();
            Assert.Equal(new[] { 1, 2 }, new[] { watched, cancelled });
            Assert.Null(UnityEngine.Object.FindObjectOfType<NativeBlocker>());
        }

        // Job 4: the pause dialog's Help opens the support site with the device, version and player id.
        [Fact]
        public void Support_HelpOpensZenDeskUrlWithDeviceVersionAndPlayerId()
        {
            TestSupport.Begin();
            new GameObject("ZenDesk").AddComponent<ZenDesk>();
            var pause = new GameObject("Pause");
            pause.SetActive(false);
            pause.AddComponent<PauseDialog>().Help();

            Assert.Equal("https://support-desk.example/hc/en-us?is_mobile=false"
                + "&deviceModel=" + WWW.EscapeURL(SystemInfo.deviceModel)
                + "&deviceOS=" + WWW.EscapeURL(SystemInfo.operatingSystem)
                + "&version=" + WWW.EscapeURL(Application.version) + "&platformId=" + PlayerID.GetUnhashedPlayerID() + "&platform=android",
                Application.lastOpenedURL);
        }
    }
}
