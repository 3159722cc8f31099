using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Telvelor.Framework
{
    /// <summary>
    /// Loads scenes and reports their progress every frame, then calls the completion, which may
    /// be null.
    /// </summary>
    public class ScenesMgr : SingletonBase<ScenesMgr>
    {
        /// <summary>
        /// A scene of the build, loaded as Single.
        /// </summary>
        public void LoadSceneAsyn(string sceneName, UnityAction<float> onProgress, UnityAction onComplete)
        {
            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
            StartCoroutine(IE_Loading(() => operation.isDone, () => operation.progress, onProgress, onComplete));
        }

        public void LoadAddressableSceneAsyn(string key, LoadSceneMode mode, UnityAction<float> onProgress, UnityAction onComplete)
        {
            var handle = Addressables.LoadSceneAsync(key, mode);
            StartCoroutine(IE_Loading(() => handle.IsDone, () => handle.PercentComplete, onProgress, onComplete));
        }

        IEnumerator IE_Loading(Func<bool> isDone, Func<float> progress, UnityAction<float> onProgress, UnityAction onComplete)
        {
            while (!isDone())
            {
                onProgress?.Invoke(progress());
                yield return null;
            }
            onProgress?.Invoke(1f);
            onComplete?.Invoke();
        }
    }
}
