// Stand-in for Unity's Addressables package. Its catalog is what the host registered: prefab
// builders by key here, and scenes through SceneManager.RegisterScene under their path.
using System;
using System.Collections.Generic;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        internal Operation<TObject> operation;

        public bool IsDone => operation.isDone;
        public float PercentComplete => operation.progress();

        /// <summary>Called at once when the operation is already done.</summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (operation.isDone)
                    value(this);
                else
                    operation.completed += value;
            }
            remove => operation.completed -= value;
        }

        public TObject WaitForCompletion()
        {
            while (!operation.isDone)
                Host.Step();
            return operation.result;
        }
    }

    internal class Operation<TObject>
    {
        internal Func<float> progress = () => 0f;
        internal bool isDone;
        internal TObject result;
        internal Action<AsyncOperationHandle<TObject>> completed;

        internal AsyncOperationHandle<TObject> Handle => new AsyncOperationHandle<TObject> { operation = this };

        internal void Finish(TObject value)
        {
            result = value;
            isDone = true;
            progress = () => 1f;
            completed?.Invoke(Handle);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    /// <summary>
    /// Empty in this stub, unlike Addressables, whose SceneInstance holds the loaded Scene.
    /// </summary>
    public struct SceneInstance
    {
    }
}

namespace UnityEngine.AddressableAssets.ResourceLocators
{
    public interface IResourceLocator
    {
    }
}

namespace UnityEngine.AddressableAssets
{
    public class AssetReference
    {
        readonly string key;

        public AssetReference(string guid)
        {
            key = guid;
        }

        public virtual object RuntimeKey => key;
    }

    public static class Addressables
    {
        static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();

        class Catalog : IResourceLocator
        {
        }

        /// <summary>Stand-in-only: the function that builds the prefab under this key.</summary>
        public static void RegisterPrefab(string key, Func<GameObject> build) => prefabs[key] = build;

        /// <summary>Done on the next frame.</summary>
        public static AsyncOperationHandle<IResourceLocator> InitializeAsync()
        {
            var op = new Operation<IResourceLocator>();
            Host.Defer(() =>
            {
                op.Finish(new Catalog());
                return true;
            });
            return op.Handle;
        }

        public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single)
        {
            var op = new Operation<SceneInstance>();
            AsyncOperation load = SceneManager.LoadSceneAsync(key.ToString(), loadMode);
            op.progress = () => load.progress;
            load.completed += _ => op.Finish(new SceneInstance());
            return op.Handle;
        }

        /// <summary>Builds and wakes the prefab in the active scene; done when it returns.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(object key)
        {
            var op = new Operation<GameObject>();
            if (prefabs.TryGetValue(key.ToString(), out var build))
                op.Finish(Host.Build(build));
            else
            {
                // An unknown key finishes the handle as done with a null result after this log,
                // whereas in Addressables the operation fails with an InvalidKeyException.
                Debug.LogError($"Addressables: no prefab under key '{key}'");
                op.Finish(null);
            }
            return op.Handle;
        }
    }
}
