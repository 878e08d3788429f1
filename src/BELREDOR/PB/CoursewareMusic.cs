using BELREDOR.Misc;

namespace BELREDOR.PB
{
    /// <summary>
    /// 页面背景音乐
    /// </summary>
    public class CoursewareMusic : Singleton<CoursewareMusic>
    {
        /// <summary>
        /// Stops the music of the page before; plays this page's music at volume (0 to 100) when
        /// isPlay is set and it has one.
        /// </summary>
        public void ResetMusic(int soundId, string url, int volume, bool isPlay)
        {
            SoundManager.StopSound(SoundType.Background);
            if (isPlay)
            {
                Singleton<SoundManager>.Instance.PlaySound(SoundType.Background, soundId, url, volume);
            }
        }
    }
}
