// Stand-in for UniRx.Triggers: ObservableTriggerBase and the pointer and drag triggers, each a
// MonoBehaviour added to the GameObject that implements the EventSystems handler, plus the
// trigger behind AddTo. They finish when their object is destroyed.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        protected abstract void RaiseOnCompletedOnDestroy();

        internal override void OnDestroying()
        {
            base.OnDestroying();
            try
            {
                RaiseOnCompletedOnDestroy();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    internal abstract class ObservableEventTrigger : ObservableTriggerBase
    {
        private Subject<PointerEventData> m_Subject;

        internal IObservable<PointerEventData> AsObservable() => m_Subject ??= new Subject<PointerEventData>();

        protected void Raise(PointerEventData eventData) => m_Subject?.OnNext(eventData);

        protected override void RaiseOnCompletedOnDestroy() => m_Subject?.OnCompleted();
    }

    internal sealed class ObservablePointerClickTrigger : ObservableEventTrigger, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData) => Raise(eventData);
    }

    internal sealed class ObservableBeginDragTrigger : ObservableEventTrigger, IBeginDragHandler
    {
        public void OnBeginDrag(PointerEventData eventData) => Raise(eventData);
    }

    internal sealed class ObservableDragTrigger : ObservableEventTrigger, IDragHandler
    {
        public void OnDrag(PointerEventData eventData) => Raise(eventData);
    }

    internal sealed class ObservableEndDragTrigger : ObservableEventTrigger, IEndDragHandler
    {
        public void OnEndDrag(PointerEventData eventData) => Raise(eventData);
    }

    /// <summary>Disposes what AddTo gave it when its GameObject is destroyed, awoken or not.</summary>
    internal sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        internal readonly List<IDisposable> m_Disposables = new List<IDisposable>();

        internal override void OnDestroying()
        {
            base.OnDestroying();
            foreach (IDisposable d in m_Disposables.ToArray())
            {
                try
                {
                    d.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            m_Disposables.Clear();
        }
    }

    public static class ObservableTriggerExtensions
    {
        /// <summary>
        /// Unlike UniRx, which gives an empty observable when the component or its GameObject is
        /// null, these four extensions pass the component straight to Get with no such check.
        /// </summary>
        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component) =>
            Get<ObservablePointerClickTrigger>(component).AsObservable();

        public static IObservable<PointerEventData> OnBeginDragAsObservable(this UIBehaviour component) =>
            Get<ObservableBeginDragTrigger>(component).AsObservable();

        public static IObservable<PointerEventData> OnDragAsObservable(this UIBehaviour component) =>
            Get<ObservableDragTrigger>(component).AsObservable();

        public static IObservable<PointerEventData> OnEndDragAsObservable(this UIBehaviour component) =>
            Get<ObservableEndDragTrigger>(component).AsObservable();

        private static T Get<T>(Component component) where T : ObservableEventTrigger
        {
            T trigger = component.GetComponent<T>();
            return trigger != null ? trigger : component.gameObject.AddComponent<T>();
        }
    }
}
