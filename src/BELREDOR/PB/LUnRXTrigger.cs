using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELREDOR.PB
{
    /// <summary>
    /// The gestures of a list cell as observables, from the cell's
    /// ObservableHorizontalDragAddVerticalSlideTrigger (added when missing), and a press outside a
    /// shown overlay.
    /// </summary>
    public static class LUnRXTrigger
    {
        /// <summary>
        /// Raised at the end of a horizontal drag; vertical drags scroll the list.
        /// </summary>
        public static IObservable<PointerEventData> OnHorizontalDragAddVerticalSlideDragAsObservable(this UIBehaviour component,
            ScrollRect scroll, Func<RectTransform, RectTransform> creat, Action<RectTransform> release)
        {
            return Trigger(component).OnHorizontalDragAddVerticalSlideAsObservable(scroll, creat, release);
        }

        public static IObservable<PointerEventData> OnHorizontalDragAddVerticalSlideClickAsObservable(this UIBehaviour component)
        {
            return Trigger(component).OnPointerSingleClickAsObservable();
        }

        public static IObservable<PointerEventData> OnHorizontalDragAddVerticalSlideLongClickAsObservable(this UIBehaviour component)
        {
            return Trigger(component).OnLongPointerDownAsObservable();
        }

        /// <summary>
        /// Raised when the pointer goes down outside the component while it is shown.
        /// </summary>
        public static IObservable<Unit> OnPointerBlankClickAsObservable(this UIBehaviour component)
        {
            return Observable.Create<Unit>(observer => Observable.EveryUpdate().Subscribe(_ =>
            {
                if (component != null && component.isActiveAndEnabled && Input.GetMouseButtonDown(0))
                {
                    RectTransform rect = (RectTransform)component.transform;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, Input.mousePosition, null, out Vector2 point);
                    if (!rect.rect.Contains(point))
                    {
                        observer.OnNext(Unit.Default);
                    }
                }
            }));
        }

        private static ObservableHorizontalDragAddVerticalSlideTrigger Trigger(Component component)
        {
            return component.gameObject.GetComment<ObservableHorizontalDragAddVerticalSlideTrigger>();
        }
    }
}
