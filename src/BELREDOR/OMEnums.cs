/*
 * Page element kinds, plus platform identifiers numbered 1 to 4, so no named platform has the
 * value 0.
 */
namespace BELREDOR
{
    public enum ElementType
    {
        Image,
        TextBox,
        Line,
        ThreeDimensional,
        Group,
        RecordVideo,
        EduGuide,
        Dynamic
    }

    public enum EnumPlatform
    {
        Linux = 1,
        Window = 2,
        Android = 3,
        IOS = 4
    }
}
