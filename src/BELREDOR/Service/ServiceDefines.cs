/*
 * Home-screen item and space kinds, plus a timer callback that receives a lock flag.
 */
namespace BELREDOR.Service
{
    public enum EnumHomeItem
    {
        Template,
        ActivityBook,
        ActivityVideo,
        Video,
        UserPB,
        Everyday
    }

    public enum EnumHomeSpace
    {
        None,
        EveryDay,
        UserSpace,
        KindergartenSpace,
        Activity
    }

    public delegate void OnTimerHandler(bool isLock);
}
