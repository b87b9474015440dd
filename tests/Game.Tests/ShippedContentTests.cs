using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using static Game.Tests.GameScene;

namespace Game.Tests
{
    /// <summary>
    /// The game on what ships: Assets/Content baked and served as the Player does it (ContentBuild, the game server stand-in),
    /// the Main scene as the Player creates it (MainScene, its settings from Assets/Resources), and a new player pressing Play.
    /// The Game scene's objects (camera, GameplayConfig, board, HUD and GameController, the egg, and the dragon prefabs in the asset
    /// lookup Main reads them from) are made in the scene when Main loads "Game", as the other tests make them.
    /// </summary>
    internal sealed class ShippedGame : IDisposable
    {
        readonly GameServer.Server _server = new GameServer.Server();
        readonly UnityAction<Scene, LoadSceneMode> _onLoaded;
        readonly string _data;
        public GameController gc;
        public Board board;
        public int games;
        public string scene;
        /// <summary>What was logged before the Home scene loaded: the Home scene holds none of its objects here (README).</summary>
        public string[] errorsBeforeHome;

        public GameState state { get { return TestSupport.Get<GameState>(gc, "_state"); } }

        /// <summary>A new player's start, through Play on the splash screen, to the first turn of the intro level.</summary>
        public ShippedGame()
        {
            lock (Errors) Errors.Clear();
            _data = TestSupport.Begin();
            TestSupport.FreshProcess();
            string content = Path.Combine(_data, "server-content");
            Player.ContentBuild.Build(Path.Combine(Application.dataPath, "Content"), content);
            var backend = Object.Instantiate(Resources.Load<BackendSettings>("Data/Common/Settings/BackendSettings"));
            int port = GameServer.Server.FreePort();
            string url = "http://127.0.0.1:" + port;
            JsonUtility.FromJsonOverwrite("{\"_defaultEnvironmentSettings\":{\"_serverURL\":\"" + url + "\",\"_contentServerBaseURL\":\"" + url + "/content\"}}", backend);
            _server.Start(port, content, backend.currentEnvironment.secretKey);
            _onLoaded = (loaded, mode) =>
            {
                scene = loaded.name;
                if (scene == "Game") GameSceneObjects(loaded);
                if (scene == "Home") lock (Errors) errorsBeforeHome = Errors.ToArray();
            };
            SceneManager.sceneLoaded += _onLoaded;

            var main = Player.MainScene.Create(backend);
            Set(Main.instance, "_assetLookup", Play.Lookup());
            Run(() => main.isAskingForAccount);
            main.PressPlay();
            Run(() => games == 1 && state == GameState.PlayersTurn);
        }

        void GameSceneObjects(Scene loaded)
        {
            var before = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(loaded);
            new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>().orthographicSize = 8f;
            // The scene's settings assets are written apart from the shipped ones.
            string assets = Application.dataPath;
            Application.dataPath = Path.Combine(_data, "Assets");
            var trail = Play.Trail();
            Config(c => Set(c, "_bigMatchTrailPrefab", trail, "_objectiveCompletePrefab", trail, "_newGemTrailPrefab", trail));
            Application.dataPath = assets;
            Set(GameplayConfig.instance.itemScoring, "_upgradeParticleBurstPrefab", Prefab<ParticleSystem>().gameObject, "_particleTrailToUpgradeTargetPrefab", Prefab<Animator>().gameObject);
            Set(GameplayConfig.instance.powerupSettings, "_destroyTileBurnPrefab", Prefab<AnimEventHandler>().gameObject);
            board = Board();
            gc = Play.Controller(board, g =>
            {
                var noMatch = new GameObject("NoMatch", typeof(RectTransform), typeof(CanvasGroup));
                noMatch.SetActive(false);
                var background = Live<GameBackground>(b => Set(b, "_eggHatchSequencePrefab", Egg()));
                Set(g, "_background", background, "_noMatchDialog", noMatch);
            });
            games++;
            SceneManager.SetActiveScene(before);
        }

        // The egg: its animator enters the hatched state when the crack ends, and the fly-off's last event ends the sequence.
        static GameObject Egg()
        {
            var egg = Prefab<EggHatchSequence>(e => Set(e, "_tapsRequiredToHatch", 1, "_dragonNames", new Sprite[2], "_bannerContainer", WorldStage.Node(e.transform, "Banner", typeof(LayerSortingHelper)),
                "_mainAnim", Clips(e.GetComponent<Animator>(), Clip("EggCrack", "Hatched"), Clip("EggFlyOff", "SequenceComplete"))), typeof(Animator), typeof(EggAnimator));
            TestSupport.Get<GameObject>(egg, "_dragonMarker").SetActive(false);
            return egg.gameObject;
        }

        /// <summary>Stands in for the egg animator's transition from the crack to the hatched state (the stand-in's animator has none).</summary>
        class EggAnimator : MonoBehaviour
        {
            void Hatched() { GetComponent<Animator>().Play("EggHatched"); }
        }

        /// <summary>Frames, with the time that web calls (on real threads) need, until done.</summary>
        public void Run(Func<bool> done, int frames = 20000)
        {
            Assert.True(Engine.RunUntil(() => { Thread.Sleep(1); return done(); }, frames), "gave up waiting\n" + string.Join("\n", Errors));
        }

        /// <summary>The player merges groups, lowest value first (a tap selects one, a second tap merges it), until the level is won.</summary>
        public void PlayToTheWin()
        {
            while (state == GameState.PlayersTurn)
            {
                var space = board.GetAllMatchGroups().OrderBy(g => g.value).First().Cast<BoardItem>().First().space;
                for (int i = 0; i < 2; i++)
                {
                    space.OnPointerDown(null);
                    space.OnPointerUp(null);
                    space.OnMouseUpAsButton();
                    Engine.Frame();
                }
                Run(() => state != GameState.BoardPhases);
            }
            Assert.Equal(GameState.Won, state);
        }

        /// <summary>The player taps the screen until the hatched egg's dragon takes off.</summary>
        public void HatchAndTakeOff()
        {
            Run(() =>
            {
                Input.mouseButtonsDown[0] = !Input.mouseButtonsDown[0];
                var egg = Object.FindObjectOfType<EggHatchSequence>();
                return egg != null && TestSupport.Get<Animator>(egg, "_mainAnim").IsInState("EggFlyOff");
            });
            Input.mouseButtonsDown[0] = false;
        }

        public void Dispose()
        {
            SceneManager.sceneLoaded -= _onLoaded;
            _server.Stop();
        }
    }

    public class ShippedContentTests
    {
        [Fact]
        public void ANewPlayerWinsTheIntro_ItsSequenceHatchesTheEgg_AndHomeIsReachedWithTheIntroSeenAndSaved()
        {
            using (var game = new ShippedGame())
            {
                Assert.IsType<SequenceController>(game.gc.gameControllerDelegate);

                game.PlayToTheWin();
                game.HatchAndTakeOff();
                game.Run(() => game.scene == "Home");
                Engine.Run(5);

                Assert.Empty(game.errorsBeforeHome);
                Assert.True(TestSupport.Saved(Main.instance.saveGameSettings.saveGameFullPath, "progress", new PlayerProgress()).hasSeenIntro);
            }
        }

        [Fact]
        public void World1Opens_ItsEggsFirstWinThroughTheProgramsDelegateHatchesTheDestroyer_ThenALevelStarts()
        {
            using (var game = new ShippedGame())
            {
                var world = World.firstWorld;
                bool opened = false;
                var download = typeof(Main).GetMethod("DownloadWorldRequiredBundles", BindingFlags.NonPublic | BindingFlags.Instance);
                ((IPromise)download.Invoke(Main.instance, new object[] { world })).Then(() => opened = true);
                game.Run(() => opened);

                Main.instance.GoToGameScreen(world.eggLevelInfo.level.levelState);
                game.Run(() => game.games == 2 && game.state == GameState.PlayersTurn);
                Assert.IsType<DummyGameControllerDelegate>(game.gc.gameControllerDelegate);
                Set(game.gc, "_score", world.eggLevelInfo.level.difficulties[0].score);   // the score the level asks for, short of many moves
                game.PlayToTheWin();
                game.HatchAndTakeOff();
                game.Run(() => game.scene == "Home");

                Assert.Empty(game.errorsBeforeHome);
                Assert.True(PlayerProgress.instance.HasProgressEvent(ProgressEvent.Unlock_Destroy));
                Assert.False(PlayerProgress.instance.HasProgressEvent(ProgressEvent.Unlock_Swap));
                var loading = Object.FindObjectOfType<LoadingDisplay>();
                game.Run(() => !loading.isActive);

                lock (Errors) Errors.Clear();
                Main.instance.GoToGameScreen(world.levels[0].levelState);
                game.Run(() => game.games == 3 && game.state == GameState.PlayersTurn);
                Assert.Empty(Errors);
            }
        }

        [Fact]
        public void APremiumPurchaseAsksWithTheEnglishPromptAndPaysOnBuy()
        {
            using (var game = new ShippedGame())
            {
                var premium = Inventory.instance.GetCurrency(CurrencyType.Premium);
                int before = premium.total;

                Main.instance.storeSettings.purchaseHooksData.destroyerPurchase.Purchase();
                var dialog = DialogManager.GetModalDialog<SimpleDialog>();
                Assert.Equal("Buy Destroyer?", dialog.GetComponentsInChildren<TextMeshProUGUI>().First(t => t.name == "Message").text);
                dialog.GetComponentsInChildren<Button>().First(b => b.GetComponentInChildren<TextMeshProUGUI>().text == "Buy").onClick.Invoke();

                Assert.Equal(before - 60, premium.total);
                Assert.Equal(1, Inventory.instance.GetCurrency(CurrencyType.Destroy).total);
                Assert.Empty(Errors);
            }
        }
    }
}
