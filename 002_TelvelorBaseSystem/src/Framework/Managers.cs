/*
 * Small process-wide helpers: empty singleton components, an Addressables start-up that raises a
 * flag when it is done, and switches for the window mode.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Telvelor.Framework
{
    /// <summary>
    /// Runs coroutines for code that has no MonoBehaviour of its own.
    /// </summary>
    public class IEnumeratorHelper : SingletonBase<IEnumeratorHelper>
    {
    }

    public class PlayTimer : SingletonBase<PlayTimer>
    {
    }

    public static class AddressMgr
    {
        /// <summary>
        /// Stays false until the initialisation begun by Init completes, so code should check it
        /// before loading by key.
        /// </summary>
        public static bool isInit { get; private set; } = false;

        public static void Init()
        {
            // The flag is set in the completion callback, so Init returns before isInit turns
            // true.
            Addressables.InitializeAsync().Completed += (handle) =>
            {
                isInit = true;
            };
        }
    }

    public class ScreenUtilities : SingletonBase<ScreenUtilities>
    {
        public void SetFullscreen()
        {
            Screen.fullScreen = true;
        }

        public void SetWindowed(int width, int height)
        {
            Screen.SetResolution(width, height, FullScreenMode.Windowed);
        }
    }
}
