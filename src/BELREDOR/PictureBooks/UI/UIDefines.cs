/*
 * UI vocabulary for the picture-book editor: enums naming menus, panels, operations, drag, pose,
 * resize, rotate-zoom and text-box kinds, plus pointer-event interfaces for double-click,
 * long-press and single-click and an icon-selection callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace BELREDOR.PictureBooks.UI
{
    public enum AssetType
    {
        InterImage,
        InterTextbox,
        InterGroup,
        InterEduGuide,
        Dynamic
    }

    public enum BottomMenuType
    {
        Brush,
        Assets,
        Text,
        Effect,
        Theme,
        Direct,
        Video,
        Null
    }

    /// <summary>
    /// Each value is a distinct power of two, so buttons can be OR-ed into one mask;
    /// Copy|Delete|Lock gives 1+2+512=515, and a single button is tested with a bitwise AND.
    /// </summary>
    public enum BtnType
    {
        Copy = 1,
        Delete = 2,
        UpOne = 4,
        DownOne = 8,
        Top = 16,
        Bottom = 32,
        Mirror = 64,
        Group = 128,
        OutGroup = 256,
        Lock = 512
    }

    public enum DragType
    {
        Item,
        Scroll,
        None
    }

    /// <summary>
    /// Deriving from IEventSystemHandler lets Unity's ExecuteEvents dispatch this custom callback
    /// to components that implement it.
    /// </summary>
    public interface IDoubleClickHandler : IEventSystemHandler
    {
        void OnDoubleClick(PointerEventData eventData);
    }

    public interface IIconItem
    {
        void OnSelected(Vector3 pos, Texture t2d);
    }

    public interface ILongPressHandler : IEventSystemHandler
    {
        void OnLongPress(PointerEventData eventData);
    }

    public interface ISingleClickHander : IEventSystemHandler
    {
        void OnSingleClick(PointerEventData eventData);
    }

    public enum MenuPanelType
    {
        All,
        PageModify,
        BrushStyle,
        Pose,
        ActiveItem,
        AssetDown,
        RightAsset,
        PageCopyDele,
        PageLayout,
        Magnify,
        Zoom,
        RightTools,
        MultiSelect,
        AssetAlpha,
        AssetsOperate,
        Record,
        OverView,
        NodeText,
        RightTheme,
        RelateAsset,
        Music
    }

    /// <summary>
    /// Numbering starts at 1 and runs to Null = 16, so default(OperateType) is 0 and matches no
    /// member.
    /// </summary>
    public enum OperateType
    {
        Copy = 1,
        Delete,
        BeganGroup,
        Grouping,
        OutGroup,
        EndGroup,
        CancelGroup,
        Mirror,
        SetIcon,
        SetTextStyle,
        SetTop,
        SetBottom,
        SetOneUp,
        SetOneDown,
        GroupNow,
        Null
    }

    internal enum PointOnObj
    {
        Assets,
        TextBox,
        Group,
        Null
    }

    /// <summary>
    /// Null comes first here, so an unset PoseType is Null, unlike DragType, where None comes last
    /// and the default is Item.
    /// </summary>
    public enum PoseType
    {
        Null,
        Image,
        Text,
        Group,
        Dynamic
    }

    public enum PrefabType
    {
        Asset,
        Theme
    }

    public enum ResizeType
    {
        None,
        All,
        Children
    }

    public enum RotateZoomType
    {
        Rotate,
        Zoom,
        Null
    }

    public enum TextBoxType
    {
        Horizontal,
        Vertical,
        HorizontalWithBubble
    }

    internal enum TextScaleType
    {
        Width,
        Height,
        WidthAndHeight,
        Null
    }

    public enum ThemeOperate
    {
        AddThemeBg,
        ChangeThemeBg
    }
}
