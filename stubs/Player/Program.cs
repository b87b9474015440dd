// Stand-in for the Unity player: what the player does when the app starts, and no more. It sets the engine stand-in's
// paths, builds the content the game server offers (ContentBuild), starts the game server stand-in in-process (or uses one
// already running), creates the objects of the Main scene (MainScene), runs frames in real time and relays the player's
// input (a line on standard input, or --play, presses Play when the splash screen asks for an account).
// It stops once the launch has reached its first screen (a Home, World or Game scene loaded and the loading screen faded
// out) or at the time limit.
//
// Settings (command line, else environment, else default):
//   --assets DIR      PLAYER_ASSETS      the repo's Assets folder: the engine stand-in's Application.dataPath (found walking up)
//   --data DIR        PLAYER_DATA        Application.persistentDataPath (saves, downloads): ~/.player-data, else ./.player-data
//   --port N          PLAYER_PORT        port of the in-process server on 127.0.0.1 (0: a free one): 8085
//   --server URL      PLAYER_SERVER      use a game server already running at URL instead (e.g. http://127.0.0.1:8085;
//                                        start it with --content <data>/server-content to serve what the Player built)
//   --time-limit S    PLAYER_TIME_LIMIT  stop after S seconds of real time: 60
//   --play                               press Play at the account prompt without waiting for a line (no terminal)
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using SoltaVex.Services.Localization;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using static GameServer.Program;

namespace Player
{
    public static class Program
    {
        const string BackendSettingsPath = "Data/Common/Settings/BackendSettings";
        static readonly string[] ScreenScenes = { "Home", "World", "Game" };

        public static int Main(string[] args)
        {
            return Run(args);
        }

        /// <summary>One start of the app; returns 0 once the launch has reached its first screen, 1 at the time limit.</summary>
        public static int Run(string[] args)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string data = Path.GetFullPath(Setting(args, "--data", "PLAYER_DATA",
                Path.Combine(string.IsNullOrEmpty(home) ? "." : home, ".player-data")));
            int port = int.Parse(Setting(args, "--port", "PLAYER_PORT", "8085"));
            string serverUrl = Setting(args, "--server", "PLAYER_SERVER", null);
            double timeLimit = double.Parse(Setting(args, "--time-limit", "PLAYER_TIME_LIMIT", "60"), System.Globalization.CultureInfo.InvariantCulture);
            bool autoPlay = Array.IndexOf(args, "--play") >= 0;

            Engine.Reset();
            string assets = Setting(args, "--assets", "PLAYER_ASSETS", null);
            if (assets != null) Application.dataPath = Path.GetFullPath(assets);
            Application.persistentDataPath = data;
            Directory.CreateDirectory(data);
            Debug.Log("Player: assets " + Application.dataPath + ", persistent data " + data);

            // The content the server offers, built from the content source the way a build pipeline does.
            string contentFolder = Path.Combine(data, "server-content");
            ContentBuild.Build(Path.Combine(Application.dataPath, "Content"), contentFolder);

            // The backend settings asset points at the server through the URL set here, on the Player's copy of the asset.
            var backendSettings = Object.Instantiate(Resources.Load<BackendSettings>(BackendSettingsPath));
            GameServer.Server server = null;
            bool ownServer = serverUrl == null;
            if (ownServer)
            {
                if (port == 0) port = GameServer.Server.FreePort();
                serverUrl = "http://127.0.0.1:" + port;
            }
            serverUrl = serverUrl.TrimEnd('/');
            JsonUtility.FromJsonOverwrite("{\"_defaultEnvironmentSettings\":{\"_serverURL\":\"" + serverUrl + "\",\"_contentServerBaseURL\":\"" + serverUrl + "/content\"}}", backendSettings);
            if (ownServer)
            {
                server = new GameServer.Server();
                server.Start(port, contentFolder, backendSettings.currentEnvironment.secretKey);
                Debug.Log("Player: game server started at " + server.Url + ", content from " + contentFolder);
            }
            else Debug.Log("Player: using the game server at " + serverUrl);

            string reachedScene = null;
            UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onSceneLoaded = (scene, mode) =>
            {
                if (Array.IndexOf(ScreenScenes, scene.name) < 0) return;
                reachedScene = scene.name;
                Debug.Log("Player: scene \"" + scene.name + "\" loaded. Scenes are not part of this checkout: it holds none of its objects ("
                    + (scene.name == "Home" ? "RoostScroller" : scene.name == "World" ? "WorldController" : "GameController") + "), so the launch stops here.");
            };
            SceneManager.sceneLoaded += onSceneLoaded;

            // Localization has no log line of its own: the Player reports each library the game sets.
            Action<LocalizationLibrary> onLocalizationChanged = library => Debug.Log("Player: localization reloaded: \"" + library.name
                + "\" library (okButton = \"" + (string)SystemLocalizationSettings.main.okButton + "\").");
            bool localizationReported = false, progressReported = false;
            GameObject reportedDialog = null;

            var input = autoPlay ? null : StartReadingInput();
            try
            {
                var scene = MainScene.Create(backendSettings);
                bool prompted = false;
                var clock = Stopwatch.StartNew();
                TimeSpan? reachedAt = null;
                while (clock.Elapsed.TotalSeconds < timeLimit)
                {
                    var frameStart = clock.Elapsed;
                    Engine.Frame();

                    // LoadPlayerProgress has no log line of its own: right after the local and the server save are read,
                    // AudioManager.Initialize sets the saved volumes on the (blank) mixer, which is when the Player reports the progress.
                    if (!progressReported && scene.mixer.GetFloat("MusicVolume", out _))
                    {
                        progressReported = true;
                        Debug.Log("Player: progress read: first session: "
                            + (PlayerProgress.instance.isFirstSession ? "yes" : "no") + ", intro seen: " + (PlayerProgress.instance.hasSeenIntro ? "yes" : "no")
                            + ", last scene: " + PlayerProgress.instance.lastSavedScene + ".");
                    }

                    if (!localizationReported && LocalizationManager.isInitialized)
                    {
                        localizationReported = true;
                        Debug.Log("Player: localization loaded from the localization bundle (okButton = \"" + (string)SystemLocalizationSettings.main.okButton + "\").");
                        LocalizationManager.Instance.onLocalizationChanged += onLocalizationChanged;
                    }

                    // A message dialog (SimpleDialog or ScrollableSimpleDialog) shows: the Player reports its texts once.
                    var dialog = DialogManager.GetModalDialog<SimpleDialog>();
                    if (dialog != null && dialog != reportedDialog)
                    {
                        reportedDialog = dialog;
                        Debug.Log("Player: a dialog shows: \"" + string.Join("\" / \"", Array.ConvertAll(dialog.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text)) + "\".");
                    }

                    // The splash screen asks for an account: a line typed (or --play) presses Play.
                    if (scene.isAskingForAccount)
                    {
                        if (!prompted)
                        {
                            prompted = true;
                            Debug.Log("Player: the splash screen asks for an account." + (autoPlay ? "" : " Press Enter to Play."));
                        }
                        string line;
                        if (autoPlay || (input != null && input.TryDequeue(out line)))
                        {
                            Debug.Log("Player: Play pressed.");
                            scene.PressPlay();
                        }
                    }
                    else prompted = false;

                    // The first screen is reached when its scene is loaded and the loading screen has faded out.
                    if (reachedScene != null && reachedAt == null && !scene.isLoadingScreenShowing) reachedAt = clock.Elapsed;
                    if (reachedAt != null && (clock.Elapsed - reachedAt.Value).TotalSeconds > 0.5) break;

                    var left = TimeSpan.FromSeconds(Engine.frameTime) - (clock.Elapsed - frameStart);
                    if (left > TimeSpan.Zero) Thread.Sleep(left);
                }

                if (reachedAt != null)
                {
                    Debug.Log("Player: the launch reached the \"" + reachedScene + "\" screen after " + clock.Elapsed.TotalSeconds.ToString("0.0") + " s.");
                    return 0;
                }
                Debug.LogWarning("Player: stopped at the time limit (" + timeLimit + " s) before the launch reached a screen.");
                return 1;
            }
            finally
            {
                SceneManager.sceneLoaded -= onSceneLoaded;
                if (LocalizationManager.isInitialized) LocalizationManager.Instance.onLocalizationChanged -= onLocalizationChanged;
                if (server != null) server.Stop();
            }
        }

        // Lines typed on standard input, read on their own thread so frames keep running.
        static ConcurrentQueue<string> StartReadingInput()
        {
            var lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
            }) { IsBackground = true, Name = "Player input" }.Start();
            return lines;
        }
    }
}
