using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoltaVex.Hatched.Features.Sequences;
using SoltaVex.Hatched.Features.Sequences.Actions;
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
    /// The game as Main runs it, for the screens that load the "Game" scene: the Play scene (content, progress, the Main
    /// scene's singletons) with a live Main (not enabled, so it starts no launch) and its loading screen. The Game scene's
    /// objects (the board, the HUD and the GameController) are made when the scene loads, in that scene, as Unity loads them.
    /// </summary>
    internal sealed class GameScreen : IDisposable
    {
        public readonly Level level;
        readonly Play _play;
        readonly UnityAction<Scene, LoadSceneMode> _onLoaded;

        public GameController gc { get { return _play.gc; } }
        public GameState state { get { return _play.state; } }

        /// <summary>The level (see GameScene.Level) with a move limit of 10 and a "make one of value make" objective.</summary>
        public GameScreen(string[] rows, string ftueSequence = "", int make = 5)
        {
            _play = new Play(rows, 10, new[] { "MakeItem " + make + " 1" });
            _play.level.ftueSequence = ftueSequence;
            var prefab = _play.Scene(m => { Set(m, "_minLoadTime", 0.1f); m.enabled = false; }, () => new[] {
                new object[] { "name", "PlotPointTemplateDisplay", "prefab", Prefab<LayerSortingHelper>().gameObject },
                new object[] { "name", "tapper", "isModal", true, "prefab", Prefab<SequenceTapper>(null, typeof(LayerSortingHelper)).gameObject } });
            var loading = TestSupport.Get<LoadingDisplay>(prefab, "_loadingDisplay");
            string colors = "[" + string.Join(",", Enumerable.Repeat("{}", 11)) + "]";
            JsonUtility.FromJsonOverwrite("{\"_bgPerItem\":" + colors + ",\"_progressBarPerItem\":" + colors + "}", loading);
            loading.gameObject.AddComponent<LayerSortingHelper>();
            var music = TestSupport.Get<IList>(prefab.audioManager, "_musicTriggers");
            music.Add(JsonUtility.FromJson("{\"_name\":\"Loading\"}", music.GetType().GetGenericArguments()[0]));
            Fill(music[music.Count - 1], prefab.audioManager.gameObject, 1);
            TestSupport.Set(typeof(Main), "_instance", Object.Instantiate(prefab));
            this.level = World.firstWorld.levels[0];
            _onLoaded = (scene, mode) => { if (scene.name == "Game") GameSceneObjects(scene); };
            SceneManager.sceneLoaded += _onLoaded;
        }

        public void Dispose() { SceneManager.sceneLoaded -= _onLoaded; }

        // What the Game scene holds; made in that scene, so unloading it destroys them.
        void GameSceneObjects(Scene scene)
        {
            var before = SceneManager.GetActiveScene();
            SceneManager.SetActiveScene(scene);
            _play.board = Board();
            _play.gc = Play.Controller(_play.board);
            SceneManager.SetActiveScene(before);
        }

        public void Run(Func<bool> until, int frames = 3000) { _play.Run(until, frames); }

        public void Tap(int col, int row) { _play.Tap(col, row); }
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

                foreach (var col in new[] { 0, 2 }) game.Tap(col, 4);     // three 1s make the 2 the level asks for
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
