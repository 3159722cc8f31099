using UnityEngine;

namespace Telvelor.Framework
{
    /// <summary>
    /// A manager that always exists: I() gives the live one, else one found in the loaded scenes,
    /// else a new object named after T that is kept across scene loads.
    /// </summary>
    public class SingletonBase<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T I()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            if (instance == null)
            {
                GameObject obj = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(obj);
                instance = obj.AddComponent<T>();
            }
            return instance;
        }
    }

    /// <summary>
    /// A component that belongs to one scene: I() gives the live one found in the loaded scenes, or
    /// null. It is never created here and goes with its scene.
    /// </summary>
    public class SingletonBaseInScene<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T I()
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }
}
