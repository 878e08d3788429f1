using System.Linq;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.PictureBooks.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PictureBooks.Tests
{
    public class EditorTests : EditorTest
    {
        private static Color32 Pixel(string assetKey)
        {
            var texture = new Texture2D(2, 2);
            lock (Backend.Store)
            {
                texture.LoadImage(Backend.Store.GetObject("assets", assetKey));
            }
            return texture.GetPixel(0, 0);
        }

        private static Color32 Pixel(Texture texture) => ((Texture2D)texture).GetPixel(0, 0);

        /// <summary>E1: a template opens as the user's own copy, pages and elements rebuilt; the copy then opens again at another page.</summary>
        [Fact]
        public void E1_OpenTemplateAndBook()
        {
            OpenCopy();
            string cmId = CoursewareManager.CoursewareId, second = CoursewareManager.PageIdList[1];
            Assert.NotEqual(SeedDeck, cmId);
            Assert.Equal(User.user_id, CoursewareManager.CoursewareUserId);
            Assert.Equal(2, LeftPageLayoutMenu.Instance.ChildList.Count);
            Assert.Equal(Pixel("img/green.png"), Pixel(Page.page_rawImage.texture));
            LImageGameObject cat = Element<LImageGameObject>();
            Assert.Equal(Pixel("img/yellow.png"), Pixel(cat.element_rawImage.texture));
            Assert.Equal(Pixel("img/blue.png"), Pixel(Element<LImageGameObject>(1).element_rawImage.texture));
            Assert.Equal("小猫钓鱼", Element<LTextboxGameObject>().inputField.text);

            CoursewareManager.LoadWeb();
            RunUntil(() => OMScenesManager.CurrentScene == EnumSceneType.Home);
            Assert.Null(CoursewareManager.CurrentCM);
            Open(() => CoursewareManager.OpenCourseware(cmId, second));
            RunUntil(() => Page.GetElementCount() == 2);
            Assert.Equal("钓到啦！", Element<LTextboxGameObject>().inputField.text);
            Assert.Equal(Pixel("img/blue.png"), Pixel(Page.page_rawImage.texture));
        }
    }
}
