/*
 * Adds addressable scenes on top of the current one and unloads scenes, with no progress or
 * completion handling.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Telvelor.Framework;

namespace Telvelor.BaseSystem
{
    public class InGameSceneMgr : SingletonBaseInScene<InGameSceneMgr>
    {
        public void LoadAdditiveScene(string sceneName)
        {
            SingletonBase<ScenesMgr>.I().LoadAddressableSceneAsyn(sceneName, LoadSceneMode.Additive, (x) =>
            {
            }, () =>
            {
            });
        }

        public void UnloadScene(Scene unloadedScene)
        {
            // Unloads directly through SceneManager rather than ScenesMgr.
            SceneManager.UnloadSceneAsync(unloadedScene);
        }
    }
}
