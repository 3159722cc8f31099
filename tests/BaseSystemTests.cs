/*
 * Tests the game's base systems end to end on the simulated host: start-up into the main menu,
 * writing and reading the player settings and save file, the fallback to defaults, scene changes
 * with and without the loading panel, additive scenes, the pause menu and its status rules, and
 * the audio manager's FMOD events. The tests share static state in GameManager, AudioMgr and the
 * scene manager, and also the files on disk, so several of them undo what they change at the end.
 * Host.Step advances a single frame, while World.RunUntil and World.Wait run the game for longer.
 */
using System.IO;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using Newtonsoft.Json.Linq;
using Telvelor.BaseSystem;
using Telvelor.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BaseSystemTests
    {
        /// <summary>
        /// Both paths lie under World.DataPath, and the tests below create, read and delete these
        /// real files, so a file one test leaves behind can be seen by a later one.
        /// </summary>
        static string SettingsFile => Path.Combine(World.DataPath, Constant.PlayerSettingFilePath);
        static string SaveFile => Path.Combine(World.DataPath, Constant.SaveFilePath);

        [Fact]
        public void StartGoesFromInitEverythingToTheMainMenuWithSettingsApplied()
        {
            var started = World.Started;

            Assert.True(GameManager.isInit);
            Assert.Equal(GameStatus.MainMenu, started.status);
            Assert.Equal(Constant.MainMenuSceneName, started.scene);
            // 1600x900 windowed is also the resolution the loader gives when no settings file
            // exists, as the missing-files test checks.
            Assert.Equal((1600, 900, false), (started.width, started.height, started.fullScreen));
            Assert.Equal((1f, 1f), (started.music, started.sfx));
        }

        [Fact]
        public void SettingsAreWrittenReadBackAndApplied()
        {
            GameManager.curSettings.MusicVolume = 0.5f;
            GameManager.curSettings.SFX_Volume = 0.25f;
            // The volumes set just above reach the file as well, because after curSettings is
            // replaced, MusicVolume 0.5 comes back from it.
            GameManager.ScreenSizeChangedSave(new Vector2Int(1280, 720));
            Assert.Equal(new[] { 1280, 720 }, JObject.Parse(File.ReadAllText(SettingsFile))["Resolution"].ToObject<int[]>());

            // Starting from a fresh PlayerSettings means the values asserted next can only have
            // come from the file.
            GameManager.curSettings = new PlayerSettings();
            GameManager.LoadPlayerSettings(() => { });

            Assert.Equal(0.5f, GameManager.curSettings.MusicVolume);
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(0.5f, AudioMgr.I().MusicVolume);
            Assert.Equal(0.25f, AudioMgr.I().SFXVolume);
            // Deleting the file and loading again brings back the defaults, so later tests don't
            // start at 1280x720 and half volume.
            File.Delete(SettingsFile);
            GameManager.LoadPlayerSettings(() => { });
        }

        [Fact]
        public void SaveFileIsWrittenAndReadBack()
        {
            GameManager.curSaveFile = new SaveFileStruct();
            GameManager.SaveSaveFile();
            // Setting the field to null shows that LoadSaveFile sets curSaveFile itself.
            GameManager.curSaveFile = null;

            GameManager.LoadSaveFile();

            Assert.True(File.Exists(SaveFile));
            Assert.Equal(Constant.SaveFileVersion, GameManager.curSaveFile.Version);
        }

        [Fact]
        public void MissingFilesOrOnesOfAnotherVersionGiveDefaults()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SaveFile));
            // Both files carry a version other than the current one, so their values must be
            // ignored: MusicVolume 0.1 and isFullScreen true come back as the defaults 1 and
            // false, and the save's version becomes Constant.SaveFileVersion.
            File.WriteAllText(SettingsFile, "{\"Version\": 0.05, \"MusicVolume\": 0.1, \"isFullScreen\": true}");
            File.WriteAllText(SaveFile, "{\"Version\": 9.9}");
            GameManager.LoadPlayerSettings(() => { });
            GameManager.LoadSaveFile();
            Assert.Equal((1f, false), (GameManager.curSettings.MusicVolume, GameManager.curSettings.isFullScreen));
            Assert.Equal(Constant.SaveFileVersion, GameManager.curSaveFile.Version);

            // With both files gone, the loaders give the same defaults, checked here through the
            // 1600x900 resolution.
            File.Delete(SettingsFile);
            File.Delete(SaveFile);
            GameManager.LoadPlayerSettings(() => { });
            GameManager.LoadSaveFile();
            Assert.Equal(new[] { 1600, 900 }, GameManager.curSettings.Resolution);
            Assert.Equal(Constant.SaveFileVersion, GameManager.curSaveFile.Version);
        }

        [Fact]
        public void SceneChangesShowTheLoadingPanelAndHideItAtTheEnd()
        {
            World.Load(Constant.MainMenuSceneName);
            GameManager.GoMainMenu();
            // One step is enough for the status to turn to Loading and for the loading panel to
            // exist, and the panel is gone once the status has left Loading.
            Host.Step();
            Assert.Equal(GameStatus.Loading, GameManager.gameStatus);
            Assert.NotNull(Object.FindObjectOfType<LoadingMgrPanel>());
            World.RunUntil(() => GameManager.gameStatus != GameStatus.Loading);
            Assert.Equal(GameStatus.MainMenu, GameManager.gameStatus);
            Assert.Null(Object.FindObjectOfType<LoadingMgrPanel>());

            // The same scene change without the panel still passes through Loading, but no
            // LoadingMgrPanel appears.
            GameManager.GoMainMenu_NotLoadingPanel();
            Host.Step();
            Assert.Equal(GameStatus.Loading, GameManager.gameStatus);
            Assert.Null(Object.FindObjectOfType<LoadingMgrPanel>());
            World.RunUntil(() => GameManager.gameStatus == GameStatus.MainMenu);

            // The save is deleted first, so the check right after StartGame shows that it writes
            // the file at once, before any frame runs.
            File.Delete(SaveFile);
            GameManager.StartGame();
            Assert.True(File.Exists(SaveFile));
            Host.Step();
            Assert.NotNull(Object.FindObjectOfType<LoadingMgrPanel>());
            World.RunUntil(() => SceneManager.GetActiveScene().path == Constant.GameMainLevelName && GameManager.gameStatus != GameStatus.Loading);
            Assert.Null(Object.FindObjectOfType<LoadingMgrPanel>());

            GameManager.GoInitScene();
            // Once the init scene is active, the status settles at MainMenu again.
            World.RunUntil(() => SceneManager.GetActiveScene().name == Constant.InitSceneName);
            World.RunUntil(() => GameManager.gameStatus == GameStatus.MainMenu);
        }

        [Fact]
        public void AdditiveScenesLoadBesideTheCurrentOneAndUnload()
        {
            World.Dialogue();
            InGameSceneMgr.I().LoadAdditiveScene(Example.GameScenes.Level02);
            // An additive load keeps the current scene, so the count becomes 2 and the main level
            // stays active.
            World.RunUntil(() => SceneManager.sceneCount == 2);
            Assert.Equal(Constant.GameMainLevelName, SceneManager.GetActiveScene().path);

            // Index 1 is the additive scene because loaded scenes are kept in load order;
            // unloading it destroys its root objects, and the level's GridHolder goes with them.
            InGameSceneMgr.I().UnloadScene(SceneManager.GetSceneAt(1));
            World.RunUntil(() => SceneManager.sceneCount == 1);
            Assert.Null(Object.FindObjectOfType<Telvelor.Gameplay.GridHolder>());
        }

        [Fact]
        public void AnOpenMenuFreezesTheGameUntilItCloses()
        {
            World.Dialogue();
            var panel = Object.FindObjectOfType<UIBase>();
            var menuCanvas = Object.FindObjectOfType<InGameMenuUICTRL>().canvasGroup;

            // Opening a panel pauses the game: the time scale goes to 0, the Resume button is
            // selected, the menu canvas is shown and usable, and the FMOD parameter isPaused is 1.
            // Closing the panel undoes each of these.
            GameManager.OpenUI(panel);
            Assert.Equal(GameStatus.InGameMenu, GameManager.gameStatus);
            Assert.True(GameManager.IsActiveUI(panel));
            Assert.Equal(0, Time.timeScale);
            Assert.Equal("Resume", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal((1f, true), (menuCanvas.alpha, menuCanvas.interactable));
            Assert.Equal(1f, World.Parameter("isPaused"));

            GameManager.CloseUI(panel);
            // Only the menu status is asserted gone here, because which status follows depends on
            // the scene, as the next test shows.
            Assert.NotEqual(GameStatus.InGameMenu, GameManager.gameStatus);
            Assert.False(GameManager.IsActiveUI(panel));
            Assert.Equal(1, Time.timeScale);
            Assert.Equal((0f, false), (menuCanvas.alpha, menuCanvas.interactable));
            Assert.Equal(0f, World.Parameter("isPaused"));
        }

        [Fact]
        public void StatusFollowsLoadingThenMenuThenScene()
        {
            World.Dialogue();
            var panel = Object.FindObjectOfType<UIBase>();
            GameManager.OpenUI(panel);
            // Loading outranks an open menu: the status is Loading even with the panel open, and
            // it returns to InGameMenu when loading finishes.
            GameManager.StartLoading();
            Assert.Equal(GameStatus.Loading, GameManager.gameStatus);
            GameManager.FinishLoading();
            Assert.Equal(GameStatus.InGameMenu, GameManager.gameStatus);
            GameManager.CloseUI(panel);
            // With no panel open and no loading, the status comes from the scene: this scene gives
            // ErrorStatus, while the main menu scene gives MainMenu once CheckStatus runs.
            Assert.Equal(GameStatus.ErrorStatus, GameManager.gameStatus);

            World.Load(Constant.MainMenuSceneName);
            GameManager.CheckStatus();
            Assert.Equal(GameStatus.MainMenu, GameManager.gameStatus);
        }

        [Fact]
        public void DestroyedPanelIsDroppedFromTheMenuStack()
        {
            World.Dialogue();
            var lower = Object.FindObjectOfType<UIBase>();
            var top = new GameObject("Top").AddComponent<UIBase>();
            GameManager.OpenUI(lower);
            GameManager.OpenUI(top);
            Assert.True(GameManager.IsActiveUI(top));

            Object.Destroy(top.gameObject);
            // CheckStatus drops the destroyed panel from the stack, so the lower panel becomes the
            // active UI again and closing it leaves the menu status.
            GameManager.CheckStatus();

            Assert.True(GameManager.IsActiveUI(lower));
            GameManager.CloseUI(lower);
            Assert.NotEqual(GameStatus.InGameMenu, GameManager.gameStatus);
        }

        [Fact]
        public void MusicIsNotRestartedAndOldTracksFade()
        {
            var audio = AudioMgr.I();
            // These references use fresh random GUIDs with test paths, and World.Events lists
            // every instance started for a path in the order they were started.
            var first = new EventReference { Path = "event:/Test/First", Guid = new FMOD.GUID(System.Guid.NewGuid()) };
            var second = new EventReference { Path = "event:/Test/Second", Guid = new FMOD.GUID(System.Guid.NewGuid()) };
            audio.PlayBGM(first);
            // Playing the current track again starts no second instance.
            audio.PlayBGM(first);
            Assert.Single(World.Events(first.Path));

            audio.PlayBGM(second);
            // Changing tracks lets the old one fade out, while StopBGM(true) stops the current one
            // at once.
            Assert.Equal(STOP_MODE.ALLOWFADEOUT, World.Events(first.Path)[0].StopMode);
            audio.StopBGM(true);
            Assert.Equal(STOP_MODE.IMMEDIATE, World.Events(second.Path)[0].StopMode);

            // Ambient sound differs: the same track again does start a new instance, so first.Path
            // now has 3 (index 0 from the music, 1 and 2 from here), and the older ambient one
            // fades out.
            audio.PlayAmbient(first);
            audio.PlayAmbient(first);
            Assert.Equal(3, World.Events(first.Path).Length);
            Assert.Equal(STOP_MODE.ALLOWFADEOUT, World.Events(first.Path)[1].StopMode);
            audio.StopAmbient();
            // StopAmbient stops the newest ambient instance.
            Assert.False(World.Playing(World.Events(first.Path)[2]));

            audio.SetBattleStatge(2);
            audio.SetSFXVolume(0.7f);
            // BattleStage is read back as an FMOD global parameter of 2. The SFX volume is set
            // back to 1 afterwards because it is shared with the other tests.
            Assert.Equal((2f, 0.7f), (World.Parameter("BattleStage"), audio.SFXVolume));
            audio.SFXVolume = 1f;
        }

        [Fact]
        public void SoundEffectsAreThrottledAndOverlappingCopiesQuieter()
        {
            var audio = AudioMgr.I();
            var click = new EventReference { Path = "event:/Test/Click", Guid = new FMOD.GUID(System.Guid.NewGuid()) };
            // The click lasts 0.5 s, and that length decides when copies overlap.
            RuntimeManager.SetEventLength(click.Path, 0.5f);

            audio.Play(click);
            audio.Play(click);
            // A second play at the same moment is dropped.
            Assert.Single(World.Events(click.Path));

            World.Wait(0.1f);
            audio.Play(click, 0.8f);
            audio.Play(click, Vector3.one);
            // Of these two calls at the same moment, only the first makes an instance, so there
            // are 2 in all. It plays at 0.8 × 0.35 = 0.28 because the first click, 0.5 s long, has
            // run for only 0.1 s.
            Assert.Equal(2, World.Events(click.Path).Length);
            Assert.Equal(0.8f * 0.35f, World.Events(click.Path)[1].Volume, 3);

            World.Wait(1f);
            Assert.True(World.Events(click.Path).All(e => e.Released));
            audio.Play(click, Vector3.one, 0.8f);
            // After 1 s every earlier click has ended and been released, so the new one overlaps
            // nothing and keeps its full 0.8.
            Assert.Equal(0.8f, World.Events(click.Path)[2].Volume);
        }
    }
}
