/*
 * Connects custom long-press, double-click and single-click handler interfaces to Unity's
 * ExecuteEvents system. Each private Execute overload validates the event data as PointerEventData
 * and calls the matching handler method. Each overload is cached once in a static delegate and
 * exposed through a read-only property, in the delegate form that ExecuteEvents.Execute accepts.
 */
using UnityEngine.EventSystems;

namespace BELREDOR.PictureBooks.UI
{
    /// <summary>
    /// 元素长按 双击 单击 事件
    /// </summary>
    public static class CustomExecuteEvents
    {
        private static void Execute(ILongPressHandler handler, BaseEventData eventData)
        {
            // ValidateEventData throws when the data is not a PointerEventData, so these events
            // must be raised with pointer event data.
            handler.OnLongPress(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
        }
        /// <summary>
        /// Cached once so every raise reuses the same delegate instead of creating a new one from
        /// the method group.
        /// </summary>
        private static readonly ExecuteEvents.EventFunction<ILongPressHandler> m_longPressHander = Execute;

        private static void Execute(IDoubleClickHandler handler, BaseEventData eventData)
        {
            handler.OnDoubleClick(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
        }
        private static readonly ExecuteEvents.EventFunction<IDoubleClickHandler> m_doubleClickHander = Execute;

        private static void Execute(ISingleClickHander handler, BaseEventData eventData)
        {
            handler.OnSingleClick(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
        }
        private static readonly ExecuteEvents.EventFunction<ISingleClickHander> m_singleClickHander = Execute;

        public static ExecuteEvents.EventFunction<IDoubleClickHandler> doubleClickHander
        {
            get { return m_doubleClickHander; }
        }

        public static ExecuteEvents.EventFunction<ILongPressHandler> longPressHander
        {
            get { return m_longPressHander; }
        }

        public static ExecuteEvents.EventFunction<ISingleClickHander> singleClickHander
        {
            get { return m_singleClickHander; }
        }
    }
}
