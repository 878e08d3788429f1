// Stand-in for UniRx's MainThreadDispatcher: a kept GameObject that hosts coroutines started
// from code that is not a MonoBehaviour.
using System.Collections;
using UnityEngine;

namespace UniRx
{
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        private static MainThreadDispatcher s_Instance;

        public new static Coroutine StartCoroutine(IEnumerator routine)
        {
            if (s_Instance == null)
            {
                var go = new GameObject("MainThreadDispatcher");
                DontDestroyOnLoad(go);
                s_Instance = go.AddComponent<MainThreadDispatcher>();
            }
            return ((MonoBehaviour)s_Instance).StartCoroutine(routine);
        }
    }
}
