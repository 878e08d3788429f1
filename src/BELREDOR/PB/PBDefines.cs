/*
 * Shared picture-book types: enums for layout adaptation, sound categories, asset, load-state,
 * scene, layer and object kinds, a struct describing one audio clip, and small interfaces for
 * camera or album access and reference clearing.
 */
namespace BELREDOR.PB
{
    public enum AdaptiveType
    {
        Width,
        Height
    }

    public enum AllShowType
    {
        First,
        Second
    }

    public enum SoundType
    {
        Background,
        Effect,
        EffectUI,
        Record
    }

    /// <summary>
    /// Each clip carries its SoundType with string key, url and path; as a struct it is copied on
    /// assignment.
    /// </summary>
    public struct AudioClipInfo
    {
        public SoundType soundType;
        public string key;
        public string url;
        public string path;
    }

    public enum EnumAssetType
    {
        Theme,
        Category,
        User
    }

    /// <summary>
    /// Declared out of numeric order: OK is 0, so default(EnumLoadState) is OK, More is positive
    /// and both failure states are negative.
    /// </summary>
    public enum EnumLoadState
    {
        More = 1,
        OK = 0,
        Error = -1,
        Fail = -2
    }

    public enum EnumSceneType
    {
        Init,
        Home,
        Theme,
        PBBrowse,
        Main,
        Graffiti,
        Cutting,
        PBReview,
        Loading
    }

    public interface ICameraAlbumBase
    {
        void OpenCameraMethod();
        void OpenAlbumMethod();
    }

    public interface ILReference
    {
        void Clear();
        int ClearReference();
    }

    public enum LayerStyle
    {
        Top,
        Buttom,
        TopOne,
        BuuttomOne
    }

    public enum MyPersonType
    {
        MyCollection,
        MyGraffiti,
        MyPhoto
    }

    public enum ObjectType
    {
        PageItem,
        PageThum,
        Frame,
        Group,
        ImageElement,
        TextBoxElement,
        Icon,
        Line,
        ImageText,
        CategoryThreeItem,
        TempRawImage,
        EduGuide,
        EduGuideBtn,
        UserHead,
        RevievGroup,
        RevievImageElement,
        RevievTextBoxElement,
        RevievPageItem
    }

    public delegate void ResourceAction<T>(T t);
}
