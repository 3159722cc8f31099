using System.Collections;
using UnityEngine;

namespace Telvelor.BaseSystem
{
    /// <summary>
    /// Sits in the first build scene, InitEverything: once GameManager has initialised, it goes on
    /// to the main menu.
    /// </summary>
    public class InitSceneStarter : MonoBehaviour
    {
        private IEnumerator Start()
        {
            // The first touch of GameManager runs its static constructor, which starts the setup.
            yield return new WaitUntil(() => GameManager.isInit);
            GameManager.GoMainMenu_NotLoadingPanel();
        }
    }
}
