using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;

namespace Telvelor.Framework
{
    /// <summary>
    /// One pool per Addressable key. A new object is instantiated through Addressables and named
    /// by its key, so it can be put back under its name. Put objects wait, inactive, under the pool,
    /// which is kept across scene loads.
    /// </summary>
    public class CachePool : SingletonBase<CachePool>
    {
        private Dictionary<string, Stack<GameObject>> pools = new Dictionary<string, Stack<GameObject>>();

        /// <summary>
        /// The callback runs before this returns, with the object active and without a parent.
        /// </summary>
        public void GetObject(AssetReference reference, UnityAction<GameObject> callback)
        {
            GetObjectNotActive(reference.RuntimeKey.ToString(), (obj) =>
            {
                obj.SetActive(true);
                callback(obj);
            });
        }

        public void GetObjectNotActive(string key, UnityAction<GameObject> callback)
        {
            GameObject obj = null;
            if (pools.TryGetValue(key, out var pool))
            {
                // Objects destroyed with a scene while they were out are skipped.
                while (obj == null && pool.Count > 0)
                {
                    obj = pool.Pop();
                }
            }
            if (obj == null)
            {
                obj = Addressables.InstantiateAsync(key).WaitForCompletion();
                obj.name = key;
                obj.SetActive(false);
            }
            obj.transform.SetParent(null);
            callback(obj);
        }

        public void PutObject(AssetReference reference, GameObject obj)
        {
            PutObject(reference.RuntimeKey.ToString(), obj);
        }

        public void PutObject(string name, GameObject obj)
        {
            if (!pools.ContainsKey(name))
            {
                pools.Add(name, new Stack<GameObject>());
            }
            obj.SetActive(false);
            obj.transform.SetParent(transform);
            pools[name].Push(obj);
        }
    }
}
