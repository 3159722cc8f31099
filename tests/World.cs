using System;
using System.IO;
using System.Linq;
using Example;
using FMOD.Studio;
using FMODUnity;
using NewPlayText;
using Telvelor.BaseSystem;
using Telvelor.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The game as the example's host runs it: the first use starts it from InitEverything with
    /// its data in a folder of its own. The engine is static state, so every test starts by
    /// loading the scene it needs.
    /// </summary>
    public static class World
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "telvelor-tests-" + Guid.NewGuid());

        /// <summary>What the start left: status, active scene, screen and the volume parameters.</summary>
        public static readonly (GameStatus status, string scene, int width, int height, bool fullScreen, float music, float sfx) Started;

        static World()
        {
            Application.persistentDataPath = DataPath;
            GameScenes.Register();
            SceneManager.LoadSceneAsync(Constant.InitSceneName);
            RunUntil(() => GameManager.gameStatus == GameStatus.MainMenu);
            Started = (GameManager.gameStatus, SceneManager.GetActiveScene().path, Screen.width, Screen.height, Screen.fullScreen, Parameter("MusicVolume"), Parameter("SFX Volume"));
        }

        public static GameAssets Assets => GameScenes.Assets;

        public static void RunUntil(Func<bool> done, float seconds = 20f)
        {
            for (float t = 0; !done(); t += Host.FrameTime)
            {
                Assert.True(t < seconds, "the game did not get there in time");
                Host.Step();
            }
        }

        public static void Wait(float seconds) => Host.RunSeconds(seconds);

        public static float Parameter(string name)
        {
            RuntimeManager.StudioSystem.getParameterByName(name, out float value);
            return value;
        }

        public static EventInstance[] Events(string path) => RuntimeManager.Created.Where(e => e.Path == path).ToArray();

        public static bool Playing(EventInstance e)
        {
            e.getPlaybackState(out var state);
            return state != PLAYBACK_STATE.STOPPED;
        }

        /// <summary>Loads a scene as Single, the way the game's scene changes do, and lets it start.</summary>
        public static void Load(string path)
        {
            var loading = SceneManager.LoadSceneAsync(path);
            RunUntil(() => loading.isDone);
            Host.Step();
        }

        /// <summary>The dialogue scene, with its starter's graph begun.</summary>
        public static PlayText Dialogue()
        {
            Load(Constant.GameMainLevelName);
            return PlayText.I();
        }

        /// <summary>A board level beside the dialogue, as the hacking node loads it, its opening dialogue played through.</summary>
        public static GridHolder Level(string path)
        {
            Dialogue();
            InGameSceneMgr.I().LoadAdditiveScene(path);
            RunUntil(() => Object.FindObjectOfType<GridHolder>() != null);
            var grid = Object.FindObjectOfType<GridHolder>();
            if (Object.FindObjectOfType<ShowDialogue>() != null)
            {
                Wait(0.6f);
                RunUntil(() =>
                {
                    Key();
                    return grid.MouseClickProjector.enabled;
                });
            }
            return grid;
        }

        public static void Key(KeyCode key = KeyCode.Return)
        {
            Input.PressKey(key);
            Host.Step();
        }

        /// <summary>Moves the pointer to the middle of a board cell.</summary>
        public static void Point(int x, int y)
        {
            Input.mousePosition = new Vector3((x + 0.5f) * Camera.PixelsPerUnit, (y + 0.5f) * Camera.PixelsPerUnit, 0);
            Host.Step();
        }

        public static void Press()
        {
            Input.PressMouseButton(0);
            Host.Step();
        }

        public static void Release()
        {
            Input.ReleaseMouseButton(0);
            Host.Step();
        }

        public static void RightClick(int x, int y)
        {
            Point(x, y);
            Input.ReleaseMouseButton(1);
            Host.Step();
        }

        /// <summary>Presses on the first cell and drags through the others, cell by cell.</summary>
        public static void Drag(params (int x, int y)[] cells)
        {
            Point(cells[0].x, cells[0].y);
            Press();
            foreach (var (x, y) in cells.Skip(1))
            {
                Point(x, y);
            }
        }

        public static SingleGridType Cell(GridHolder grid, int x, int y) => grid.AllGridData[x, y].singleGridType;
    }
}
