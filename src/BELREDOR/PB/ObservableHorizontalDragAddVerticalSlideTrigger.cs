using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BELREDOR.PB
{
	/// <summary>
	/// A trigger that tells horizontal drags from vertical slides on a UI element inside a scroll view,
	/// and also reports single clicks and long presses.
	/// </summary>
	[DisallowMultipleComponent]
	public class ObservableHorizontalDragAddVerticalSlideTrigger : ObservableTriggerBase,
		IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
	{
		/// <summary>
		/// Enumerates different drag types: Vertical, Horizontal, or None.
		/// </summary>
		public enum DragType
		{
			/// <summary>
			/// Represents a vertical drag event.
			/// </summary>
			Vertical,

			/// <summary>
			/// Represents a horizontal drag event.
			/// </summary>
			Horizontal,

			/// <summary>
			/// Represents no drag event.
			/// </summary>
			None
		}

		/// <summary>
		/// Represents the type of drag for the observable trigger.
		/// </summary>
		private DragType dragType = DragType.None;
		private int checkTimes;
		private UnityEngine.UI.ScrollRect scrollRect;
		private RectTransform target;
		private Func<RectTransform, RectTransform> CreatGame;
		private Action<RectTransform> Release;
		private Vector2 totalDelta = Vector2.zero;
		private float? raiseTime;
		private PointerEventData currentData;
		private bool isLong;
		private bool isDrag;
		private bool isInit;
		private Subject<PointerEventData> onPointerSingleClick;
		private Subject<PointerEventData> onLongPointerDown;
		private Subject<PointerEventData> onEndDrag;
		
		/// <summary>
		/// The time in seconds the pointer must be held down before a long press is raised.
		/// </summary>
		public float IntervalSecond = 0.8f;

		/// <summary>
		/// Starts the per-frame check that raises the long press event; it ends when the element is
		/// destroyed.
		/// </summary>
		private void Init()
		{
			// Set before subscribing so the per-frame check starts only once, whichever observable
			// is requested first.
			isInit = true;
			Observable.EveryUpdate()
				.Subscribe(_ =>
				{
					// The long press is not raised once a drag has begun. Real time is used, so
					// the delay does not depend on Time.timeScale.
					if (this.raiseTime != null && this.raiseTime <= Time.realtimeSinceStartup && !this.isDrag)
					{
						// This passes the event data from the press, not from the current frame.
						this.onLongPointerDown?.OnNext(this.currentData);
						// Clearing the time makes the long press fire at most once per press.
						this.raiseTime = null;
						this.isLong = true;
					}
				}).AddTo(this);
		}
		
		/// <summary>
		/// Returns an observable sequence of a PointerEventData for OnHorizontalDragAddVerticalSlideAsObservable.
		/// </summary>
		/// <param name="scroll">The ScrollRect that receives vertical slides.</param>
		/// <param name="creat">The function that creates the element moved during a horizontal drag.</param>
		/// <param name="release">The action that releases the element created for a horizontal drag.</param>
		/// <returns>Returns the IObservable of PointerEventData, raised when a horizontal drag ends.</returns>
		public System.IObservable<PointerEventData> OnHorizontalDragAddVerticalSlideAsObservable(
			UnityEngine.UI.ScrollRect scroll,
			Func<RectTransform, RectTransform> creat,
			Action<RectTransform> release)
		{
			if (!this.isInit)
			{
				this.Init();
			}
			
			CreatGame = creat;
			scrollRect = scroll;
			Release = release;
			// Each call replaces the scroll view and callbacks but returns the same subject.
			return this.onEndDrag ?? (this.onEndDrag = new Subject<PointerEventData>());
		}

		/// <summary>
		/// Executes cleanup operations and invokes relevant subject completion callbacks when the object is destroyed.
		/// </summary>
		protected override void RaiseOnCompletedOnDestroy()
		{
			this.onEndDrag?.OnCompleted();
			this.onPointerSingleClick?.OnCompleted();
			this.onLongPointerDown?.OnCompleted();
		}

		/// <summary>
		/// Represents the event handler for the begin drag event.
		/// </summary>
		/// <param name="eventData">The event data of the pointer begin drag event.</param>
		public void OnBeginDrag(PointerEventData eventData)
		{
			// Once a long press has fired, drag events are ignored until the pointer is released.
			if (this.isLong)
			{
				return;
			}

			this.isDrag = true;
			if (this.scrollRect != null)
			{
				this.scrollRect.OnBeginDrag(eventData);
			}
		}

		/// <summary>
		/// Handles the logic for dragging with either horizontal or vertical movement based on the drag type.
		/// </summary>
		/// <param name="eventData">The event data containing information about the drag event.</param>
		public void OnDrag(PointerEventData eventData)
		{
			if (this.isLong)
			{
				return;
			}

			var delta = eventData.delta;
			switch (dragType)
			{
				case DragType.Horizontal:
				{
					if (this.target != null)
					{
						this.target.position = eventData.position;
					}

					break;
				}
				case DragType.None:
				{
					// Absolute values are summed so back-and-forth movement adds up instead of
					// cancelling.
					totalDelta += new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));
					checkTimes++;
					if (checkTimes > 2)
					{
						// The drag is classified on the third drag event. It counts as vertical
						// when the summed vertical movement is at least 1.23 times the horizontal
						// one: 10 across and 13 down gives 12.3 <= 13, so vertical; 10 across and
						// 12 down is horizontal.
						if (totalDelta.x * 1.23f <= totalDelta.y)
						{
							dragType = DragType.Vertical;
						}
						else
						{
							dragType = DragType.Horizontal;
							// The copy is built from this element's RectTransform, placed under
							// the pointer and given the same size.
							target = CreatGame(this.gameObject.GetComponent<RectTransform>());
							this.target.position = eventData.position;
							target.sizeDelta = GetComponent<RectTransform>().sizeDelta;
						}
					}
					break;
				}
			}

			// The ScrollRect receives the drag events of a vertical slide, and those while the type is
			// still undecided.
			if (dragType != DragType.Horizontal && this.scrollRect != null)
			{
				this.scrollRect.OnDrag(eventData);
			}
		}

		/// <inheritdoc/>
		public void OnEndDrag(PointerEventData eventData)
		{
			if (this.isLong)
			{
				return;
			}

			totalDelta = Vector2.zero;
			checkTimes = 0;
			// A copy exists only after a horizontal drag and is cleared so the next drag starts
			// without one.
			if (target != null && Release != null)
			{
				Release(target);
				target = null;
			}
			if (this.scrollRect != null)
			{
				this.scrollRect.OnEndDrag(eventData);
			}

			if (dragType == DragType.Horizontal)
			{
				this.onEndDrag?.OnNext(eventData);
			}

			// Reset only after the horizontal check above has used the type.
			dragType = DragType.None;
		}

		/// <inheritdoc/>
		public void OnPointerDown(PointerEventData eventData)
		{
			currentData = eventData;
			raiseTime = Time.realtimeSinceStartup + IntervalSecond;
		}

		/// <inheritdoc/>
		public void OnPointerUp(PointerEventData eventData)
		{
			// A click is reported only when the press had no drag and no long press.
			if (!this.isDrag && !this.isLong && this.onPointerSingleClick != null && !this.isDrag)
			{
				this.onPointerSingleClick.OnNext(eventData);
			}

			raiseTime = null;
			isLong = false;
			isDrag = false;
		}

		/// <summary>
		/// Returns an observable sequence raised when the pointer is held down for IntervalSecond without dragging.
		/// </summary>
		public System.IObservable<PointerEventData> OnLongPointerDownAsObservable()
		{
			if (!this.isInit)
			{
				this.Init();
			}

			return this.onLongPointerDown ?? (this.onLongPointerDown = new Subject<PointerEventData>());
		}

		/// <summary>
		/// Returns an observable sequence raised when the pointer is released without a drag or long press.
		/// </summary>
		public System.IObservable<PointerEventData> OnPointerSingleClickAsObservable()
		{
			if (!this.isInit)
			{
				this.Init();
			}

			return this.onPointerSingleClick ?? (this.onPointerSingleClick = new Subject<PointerEventData>());
		}
	}
}
