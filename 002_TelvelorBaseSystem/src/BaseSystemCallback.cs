/*
 * Keeps game-wide state in a static GameManager: current settings and save file, the player
 * object, the stack of open UI panels and a derived GameStatus. The static constructor starts
 * IE_Init as a coroutine. It loads settings, the save file and the addressable loading panel
 * before setting isInit. Scene changes wrap their loads in StartLoading and FinishLoading, and UI
 * panels report through OpenUI and CloseUI. Each of these calls CheckStatus, which recomputes the
 * status, sets Time.timeScale and audio pause, and raises OnShowGameMenuUI and OnGameStatusChange.
 */
using UnityEngine.Events;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Telvelor.Framework;

namespace Telvelor.BaseSystem
{
    public enum GameStatus
    {
        InGame, InGameMenu, Loading, MainMenu, ErrorStatus
    }

    public static class GameManager
    {
        /// <summary>
        /// Starts as Loading and changes only when CheckStatus runs; setting isInit alone does not
        /// update it.
        /// </summary>
        public static GameStatus gameStatus { get; private set; } = GameStatus.Loading;

        public static PlayerSettings curSettings = new PlayerSettings();

        public static SaveFileStruct curSaveFile = null;

        public static bool isInit { get; private set; } = false;

        public static bool isDebugging = false;

        //Avatar
        private static GameObject m_player;
        public static GameObject Player { get { return m_player; } }

        private static Transform m_fakePlayer;

        /// <summary>
        /// Player's Position
        /// </summary>
        public static Vector3 PlayerPosition
        {
            // Unity's bool test treats a destroyed fake transform as unset. When one is set, its
            // position is reported instead of the avatar's.
            get
            {
                if (!m_fakePlayer)
                    return m_player.transform.position;
                return m_fakePlayer.position;
            }
        }
        /// <summary>
        /// Player's Position(even though in Fake mode)
        /// </summary>
        public static Vector3 ActualPlayerPosition { get { return m_player.transform.position; } }

        /// <summary>
        /// Both delegates start as empty lambdas, so CheckStatus can invoke them with no subscriber
        /// and without a null check.
        /// </summary>
        public static UnityAction<GameStatus> OnGameStatusChange = x => { };
        public static UnityAction<bool> OnShowGameMenuUI = x => { };

        //Loading
        private static LoadingMgrPanel loadingPanel;


        // UI info
        private static List<UIBase> OpenedUIList = new List<UIBase>();
      


        /// <summary>
        /// Runs on first use of any GameManager member, so that first access starts initialisation.
        /// </summary>
        static GameManager()
        {
            isLoading = false;
            gameStatus = GameStatus.Loading;
            SingletonBase<IEnumeratorHelper>.I().StartCoroutine(IE_Init());
        }

        static IEnumerator IE_Init()
        {
            isInit = false;

            AddressMgr.Init();

            //Init Screen Utilities
            SingletonBase<ScreenUtilities>.I();

            bool isLoadedSettings = false;
            // Settings and save file load at the same time. The waits below continue only once
            // both callbacks and AddressMgr have reported ready.
            LoadPlayerSettings(() => { isLoadedSettings = true; });
          
            bool isLoadedSaveFile=false;
            LoadSaveFile(()=> { isLoadedSaveFile = true; });

            yield return new WaitUntil(() => isLoadedSettings);
            yield return new WaitUntil(() => isLoadedSaveFile);
            yield return new WaitUntil(() => AddressMgr.isInit);

            //Load UI
            bool loadPanel = false;
            // DontDestroyOnLoad keeps the loading panel across scene loads, and the wait below
            // keeps isInit false until the panel is initialised.
            SingletonBase<CachePool>.I().GetObjectNotActive(Constant.LoadingPanelPath, (obj) =>
            {
                UnityEngine.Object.DontDestroyOnLoad(obj);
                loadingPanel = obj.GetComponent<LoadingMgrPanel>();
                loadingPanel.Init();
                loadPanel = true;
            });
            Debug.Log("Load in ready A ");
            Debug.Log("Load in ready B");
            yield return new WaitUntil(() => loadPanel);
            Debug.Log("Load in ready C");

            SingletonBase<PlayTimer>.I();
           

            Time.timeScale = Constant.DefaultTimeScale;
            Debug.Log("Load in ready D");
            isInit = true;
        }

        // ==== Settings ====
        public static void LoadPlayerSettings(UnityAction callback)
        {
            SaveFileFactory.LoadPlayerSettings((file) =>
            {
                curSettings = file;
                ApplySettings();
                callback.Invoke();
            });
        }
        /// <summary>
        /// Resolution index 0 is the width and index 1 the height, the order ScreenSizeChangedSave
        /// writes.
        /// </summary>
        public static void ApplySettings()
        {
            if (curSettings.isFullScreen)
            {
                SingletonBase<ScreenUtilities>.I().SetFullscreen();
            }
            else
            {
                SingletonBase<ScreenUtilities>.I().SetWindowed(curSettings.Resolution[0], curSettings.Resolution[1]);
            }
            SingletonBase<AudioMgr>.I().SetMusicVolume(curSettings.MusicVolume);
            SingletonBase<AudioMgr>.I().SetSFXVolume(curSettings.SFX_Volume);
        }
        public static void SavePlayerSettings(UnityAction callback = null)
        {
            SaveFileFactory.SavePlayerSettings(curSettings, callback);
        }
        public static void ScreenSizeChangedSave(Vector2Int resolution)
        {
            curSettings.Resolution = new int[] { resolution.x, resolution.y };
            SavePlayerSettings();
        }

        // ==== Save Files ====
        public static void LoadSaveFile(UnityAction callback = null)
        {
            SaveFileFactory.LoadSaveFile((file) =>
            {
                curSaveFile = file;
                callback?.Invoke();
            });
        }
        public static void SaveSaveFile(UnityAction callback = null)
        {
            SaveFileFactory.SaveSaveFile(curSaveFile,()=> { callback?.Invoke(); });
        }

        // ==== UI ====
        public static void OpenUI(UIBase UI)
        {
            // A panel that is already open keeps its place. IsActiveUI and CheckStatus treat the
            // last entry as the top panel.
            if (!OpenedUIList.Contains(UI))
            {
                OpenedUIList.Add(UI);
            }
            CheckStatus();
        }

        public static void CloseUI(UIBase UI)
        {
            OpenedUIList.Remove(UI);
            CheckStatus();
        }

        public static bool IsActiveUI(UIBase UI)
        {
            return OpenedUIList.Count > 0 && OpenedUIList.LastOne() == UI;
        }

        static bool isLoading = false;

        public static void StartLoading()
        {
            isLoading = true;
            CheckStatus();
        }

        public static void FinishLoading()
        {
            isLoading = false;
            // loadingPanel is assigned only once IE_Init's pool callback has run, so a finish
            // before that skips the panel. Progress is set to 1 before hiding.
            if (loadingPanel)
            {
                loadingPanel.UpdateProgress(1);
                loadingPanel.Hide();
            }
            CheckStatus();
        }

        //Init Everything
        public static void GoInitScene()
        {
            // Loads the init scene by name through LoadSceneAsyn, not the addressable loader that
            // the other scene changes use.
            StartLoading();
            loadingPanel.Show();
            SingletonBase<ScenesMgr>.I().LoadSceneAsyn(Constant.InitSceneName, (x) =>
            {
                loadingPanel.UpdateProgress(x);
            }, () =>
            {
                FinishLoading();
            });
        }
        //Main Menu
        public static void GoMainMenu()
        {
            StartLoading();
            loadingPanel.Show();
            SingletonBase<ScenesMgr>.I().LoadAddressableSceneAsyn(Constant.MainMenuSceneName, UnityEngine.SceneManagement.LoadSceneMode.Single, (x) =>
            {
                loadingPanel.UpdateProgress(x);
            }, () =>
            {
                FinishLoading();
            });
        }
        //Main Menu (No Loading Panel)
        public static void GoMainMenu_NotLoadingPanel()
        {
            // The panel is not shown here, but its progress is still updated during the load.
            Debug.Log("Main Menu");
            StartLoading();
            SingletonBase<ScenesMgr>.I().LoadAddressableSceneAsyn(Constant.MainMenuSceneName, UnityEngine.SceneManagement.LoadSceneMode.Single, (x) =>
            {
                loadingPanel.UpdateProgress(x);
            }, () =>
            {
                FinishLoading();
            });
        }
        //Game
        public static void StartGame()
        {
            SingletonBase<IEnumeratorHelper>.I().StartCoroutine(IE_StartLoading());
        }

        static IEnumerator IE_StartLoading()
        {
            bool isSaved = false;
            // The save write starts before the panel shows. The 0.25 s wait keeps the panel
            // visible briefly, and the scene load waits for the save to finish. FinishLoading
            // hides the panel once the scene is in.
            SaveSaveFile(() =>
            {
                isSaved = true;
            });
            StartLoading();
            loadingPanel.Show();
            yield return new WaitForSeconds(0.25f);
            yield return new WaitUntil(() => isSaved);
            SingletonBase<ScenesMgr>.I().LoadAddressableSceneAsyn(Constant.GameMainLevelName, UnityEngine.SceneManagement.LoadSceneMode.Single, (x) =>
            {
                loadingPanel.UpdateProgress(x);
            }, FinishLoading);
        }

        /// <summary>
        /// Checks in priority order: loading or not yet initialised, then any open UI, then a live
        /// player, then the main-menu scene by path, and otherwise ErrorStatus. Example: with a
        /// player present and one panel open, the result is InGameMenu, time stops and audio
        /// pauses. Closing that panel gives InGame and restores DefaultTimeScale.
        /// </summary>
        public static void CheckStatus()
        {
            OpenedUIList.ClearNull();
            if (isLoading|| !isInit)
            {
                gameStatus = GameStatus.Loading;
                SingletonBase<AudioMgr>.I().LoadingGame();
                SingletonBase<AudioMgr>.I().SetGamePause(true);
            }
            else
            if (OpenedUIList.Count > 0)
            {
                gameStatus = GameStatus.InGameMenu;
                Time.timeScale = 0;
                OpenedUIList.LastOne().SelectButtonOnPanel();
                OnShowGameMenuUI(true);
                SingletonBase<AudioMgr>.I().SetGamePause(true);
            }
            else
            if (Player)
            {
                gameStatus = GameStatus.InGame;
            }
            else
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().path == Constant.MainMenuSceneName)
            {
                gameStatus = GameStatus.MainMenu;
            }
            else
            {
                gameStatus = GameStatus.ErrorStatus;
            }

            // Every state except InGameMenu restores the time scale and hides the menu. Audio
            // stays paused while Loading, because that branch paused it.
            if (gameStatus != GameStatus.InGameMenu)
            {
                Time.timeScale = Constant.DefaultTimeScale;
                OnShowGameMenuUI(false);
                if(gameStatus!= GameStatus.Loading)
                SingletonBase<AudioMgr>.I().SetGamePause(false);
            }
            OnGameStatusChange(gameStatus);
        }
    }
}
