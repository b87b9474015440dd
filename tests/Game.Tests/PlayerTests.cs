using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class PlayerTests
    {
        // The program's start as the README gives it (the Player, no terminal): the launch opens a session on the in-process game
        // server, downloads the content, writes the save and goes to the intro level; a second start finds that save.
        [Fact]
        public void PlayerRunsTheLaunchAndASecondStartFindsTheSave()
        {
            string data = TestSupport.Begin();
            string[] args = { "--play", "--data", data, "--port", "0", "--time-limit", "60" };

            TestSupport.FreshProcess();
            Assert.Equal(0, global::Player.Program.Run(args));
            Assert.False(string.IsNullOrEmpty(Main.instance.backendManager.uid));
            Assert.True(File.Exists(Path.Combine(data, "content", "data", "levels", "intro_01.json")));
            Assert.True(new FileInfo(Main.instance.saveGameSettings.saveGameFullPath).Length > 0);
            Assert.True(PlayerProgress.instance.isFirstSession);
            Assert.False(PlayerProgress.instance.hasSeenIntro);

            TestSupport.FreshProcess();
            Assert.Equal(0, global::Player.Program.Run(args));
            Assert.False(PlayerProgress.instance.isFirstSession);
        }

        // Offline start (StartGameOnline's Catch): after a first start online has written the save, a start whose content download
        // fails while the server answers plays from the saved progress; a start with the server unreachable cannot read the server
        // save, shows the load-data error dialog and, on Continue, asks for an account again; a failed Facebook login asks again too.
        [Fact]
        public void ADownloadFailurePlaysFromTheSave_AnUnreachableServerShowsTheLoadErrorThenAsksAgain()
        {
            string data = TestSupport.Begin();
            TestSupport.FreshProcess();
            Assert.Equal(0, global::Player.Program.Run(new[] { "--play", "--data", data, "--port", "0", "--time-limit", "60" }));

            // A server that offers newer baked data than the device holds, and cannot serve it.
            string content = Path.Combine(data, "newer-content");
            Directory.CreateDirectory(content);
            File.WriteAllText(Path.Combine(content, "manifest.json"), "{\"bakedGameDataInfo\":{\"path\":\"bakedGameData.txt\",\"timestamp\":2000000000},\"bundlesInfo\":[]}");
            var server = new GameServer.Server();
            server.Start(0, content, "secret");
            try
            {
                TestSupport.FreshProcess();
                Assert.Equal(0, global::Player.Program.Run(new[] { "--play", "--data", data, "--server", server.Url, "--time-limit", "60" }));
                Assert.True(Main.instance.backendManager.isAlive);
                Assert.False(PlayerProgress.instance.isFirstSession);
            }
            finally { server.Stop(); }

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string unreachable = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TestSupport.FreshProcess();
            Assert.Equal(1, global::Player.Program.Run(new[] { "--play", "--data", data, "--server", unreachable, "--time-limit", "2" }));
            GameObject dialog = null;
            Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return (dialog = DialogManager.GetModalDialog<ScrollableSimpleDialog>()) != null; }, 5000));
            var splash = Object.FindObjectOfType<SplashScreen>();
            Assert.False(TestSupport.Get<GameObject>(splash, "_inputPanel").activeInHierarchy);
            dialog.GetComponentsInChildren<Button>().Single().onClick.Invoke();
            Assert.True(Engine.RunUntil(() => TestSupport.Get<GameObject>(splash, "_inputPanel").activeInHierarchy, 100));

            // A player logged in to Facebook opens a session before the Facebook login; when that fails too, Play asks again.
            Facebook.Unity.AccessToken.CurrentAccessToken = new Facebook.Unity.AccessToken("fb-1", new string[0]);
            try
            {
                splash.OnPlayPressed();
                Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return splash.onPlay != null; }, 5000));
            }
            finally { Facebook.Unity.AccessToken.CurrentAccessToken = null; }
        }

        // The settings dialog's paths after a start: ReloadGame reads the save again in a new session; ResetProgress empties the
        // local and the server save and starts again with defaults. Each comes back to the launch flow's screen.
        [Fact]
        public void ReloadGameReadsTheSaveAgainAndResetProgressStartsAfresh()
        {
            string data = TestSupport.Begin();
            var server = new GameServer.Server();
            server.Start(0, Path.Combine(data, "server-content"), "secret");
            try
            {
                TestSupport.FreshProcess();
                Assert.Equal(0, global::Player.Program.Run(new[] { "--play", "--data", data, "--server", server.Url, "--time-limit", "60" }));
                // The intro egg hatched: the intro is seen and the move home saves it.
                Main.instance.GoToHomeScreen(true, true);
                Assert.Equal("Home", RunUntilBackOnScreen());

                Main.instance.ReloadGame();
                Assert.Equal("Home", RunUntilBackOnScreen());
                Assert.True(PlayerProgress.instance.hasSeenIntro);
                Assert.False(PlayerProgress.instance.isFirstSession);

                Main.instance.ResetProgress();
                Assert.Equal("Game", RunUntilBackOnScreen());
                Assert.False(PlayerProgress.instance.hasSeenIntro);
            }
            finally { server.Stop(); }
        }

        // Frames paced in real time (web calls complete on real threads) until a screen's scene is loaded and the loading screen is
        // gone; returns the scene.
        static string RunUntilBackOnScreen()
        {
            string loaded = null;
            UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => loaded = scene.name;
            var loading = Object.FindObjectOfType<LoadingDisplay>();
            SceneManager.sceneLoaded += onLoaded;
            try { Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return loaded != null && !loading.isActive; }, 20000)); }
            finally { SceneManager.sceneLoaded -= onLoaded; }
            return loaded;
        }
    }
}
