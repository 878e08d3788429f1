// Stand-in for UniRx's Unit, Disposable and AddTo (DisposableExtensions): AddTo disposes when the
// GameObject is destroyed, through a small trigger component.
using System;
using System.Threading;
using UniRx.Triggers;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = default;

        public bool Equals(Unit other) => true;

        public override bool Equals(object obj) => obj is Unit;

        public override int GetHashCode() => 0;

        public override string ToString() => "()";
    }

    public static class Disposable
    {
        /// <summary>Runs the action on the first Dispose only.</summary>
        public static IDisposable Create(Action disposeAction) => new ActionDisposable(disposeAction);

        private sealed class ActionDisposable : IDisposable
        {
            private Action m_Action;

            public ActionDisposable(Action action)
            {
                m_Action = action;
            }

            public void Dispose() => Interlocked.Exchange(ref m_Action, null)?.Invoke();
        }
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            ObservableDestroyTrigger trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null)
            {
                trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            }
            trigger.m_Disposables.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable =>
            disposable.AddTo(component == null ? null : component.gameObject);
    }
}
