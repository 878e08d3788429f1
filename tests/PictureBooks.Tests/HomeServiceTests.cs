using System.Collections.Generic;
using System.Linq;
using BELREDOR.Courseware;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using Xunit;

namespace PictureBooks.Tests
{
    public class HomeServiceTests : ServiceTest
    {
        /// <summary>A deck of the user with one page holding the given number of recorded videos, saved through CoursewareHelper.</summary>
        private static CoursewareModel SaveDeck(int userId, int type, string name, int videos = 0)
        {
            CoursewareModel cm = new CoursewareModel(ConstValues.GenerateID()) { user_id = userId, courseware_type = type, courseware_name = name };
            PageModel page = new PageModel(ConstValues.GenerateID());
            for (int i = 0; i < videos; i++)
            {
                page.videos.Add(new ERecordVideoModel(i + 1, page.page_id) { oss_url = "v" + i });
            }
            cm.page_ids.Add(page.page_id);
            Assert.Equal(page.page_id, Ok<PageModel>((ok, err) => CoursewareHelper.SavePage(page, ok, err)).page_id);
            return Ok<CoursewareModel>((ok, err) => CoursewareHelper.Courseware(Config.Url(Config.API.courseware), cm, ok, err));
        }

        private static (EnumLoadState, int) Load(System.Action<UnityEngine.Events.UnityAction<EnumLoadState, int>> start)
        {
            return Call<EnumLoadState, int>(cb => start(cb));
        }

        /// <summary>H1: the daily recommendation lists the books and courses, and is kept for the session.</summary>
        [Fact]
        public void H1_DailyRecommendation()
        {
            UseBackend();
            RecommendModel rec = Ok<RecommendModel>((ok, err) => HomeServices.EveryDayRecommend(ok, err, true));
            Assert.Equal(new[] { "小猫钓鱼", "森林音乐会" }, rec.book.Select(b => b.courseware_name));
            Assert.Equal(new[] { "认识颜色", "数一数" }, rec.course.Select(c => c.courseware_name));
            RecommendModel again = null;
            HomeServices.EveryDayRecommend(r => again = r, null);
            Assert.Same(rec, again);
        }

        /// <summary>H2: the user's space rows, and the paged lists of books and videos page by page.</summary>
        [Fact]
        public void H2_UserSpaceAndPagedLists()
        {
            UseBackend();
            HomeServices.OnUserChange(true);
            int userId = SignIn().user_id;
            SaveDeck(userId, 1, "我的绘本");
            SaveDeck(userId, 0, "我的课件", 35);

            RecommendModel space = Ok<RecommendModel>((ok, err) => HomeServices.UserRecommend(userId, ok, err, true));
            Assert.Equal(new[] { "我的绘本" }, space.book.Select(b => b.courseware_name));
            Assert.Equal(35, space.videos.Count);

            Assert.Equal((EnumLoadState.OK, 2), Load(cb => HomeServices.LoadCourseware(userId, 1, cb, -1)));
            Assert.Equal((EnumLoadState.OK, 1), Load(cb => HomeServices.LoadCourseware(userId, 1, cb, 1)));
            Assert.Equal(new[] { "我的绘本" }, HomeServices.CoursewareDic[1].data.Select(c => c.courseware_name));
            Assert.Equal((EnumLoadState.More, 2), Load(cb => HomeServices.LoadCourseware(userId, 1, cb, -1)));

            Assert.Equal((EnumLoadState.OK, 35), Load(cb => HomeServices.LoadVideos(userId, 1, cb)));
            Assert.Equal(30, HomeServices.VideoList.data.Count);
            Assert.Equal((EnumLoadState.OK, 35), Load(cb => HomeServices.LoadVideos(userId, 2, cb)));
            Assert.Equal(35, HomeServices.VideoList.data.Select(v => v.oss_url).Distinct().Count());
            Assert.Equal(35, HomeServices.VideoList.data.Count);
        }

        /// <summary>H3: the activity with its entries, the paged entry lists per user, and the templates.</summary>
        [Fact]
        public void H3_ActivitySpaceAndTemplates()
        {
            UseBackend();
            int userId = SignIn().user_id;
            ActivityModel activity = Ok<ActivityModel>((ok, err) => ActivityServices.LoadActivity(userId, ok, err));
            Assert.Equal(Backend.AssetsUrl + "/activity/index.html", activity.activity_info);
            Assert.Equal((4, 2), (activity.work.Count, activity.video.Count));

            Assert.Equal((EnumLoadState.OK, 4), Load(cb => ActivityServices.LoadActivityWork(userId, cb)));
            Assert.Equal(activity.work.Select(w => w.courseware_id), ActivityServices.ActivityWork[userId].data.Select(w => w.courseware_id));
            Assert.Equal((EnumLoadState.More, 4), Load(cb => ActivityServices.LoadActivityWork(userId, cb, 1)));
            Assert.Equal((EnumLoadState.OK, 2), Load(cb => ActivityServices.LoadActivityVideo(userId, cb)));
            Assert.Equal(Backend.AssetsUrl + "/videos/sample.mp4", ActivityServices.ActivityVideos[userId].data[0].oss_url);

            List<TemplateModel> templates = Ok<List<TemplateModel>>((ok, err) => HomeServices.LoadTemplate(ok, err));
            Assert.Equal(new[] { "2024seeddeck0002", "2024seeddeck0003" }, templates.Select(t => t.courseware_id));
        }

        /// <summary>H4: covers by type; a book's cover name and image are changed on the server.</summary>
        [Fact]
        public void H4_Covers()
        {
            UseBackend();
            List<CoverModel> covers = Ok<List<CoverModel>>((ok, err) => HomeServices.GetCover(2, ok, err));
            Assert.Equal(3, covers.Count);
            Assert.All(covers, c => Assert.Equal(2, c.cover_type));

            string id = SaveDeck(SignIn().user_id, 1, "封面").courseware_id;
            Assert.Equal(0, Call<int, string>(cb => HomeServices.EditCoverName(id, "新名字", cb)).Item1);
            Assert.Equal(0, Call<int, string>(cb => HomeServices.EditCoverImg(id, 2, covers[1].cover_url, cb)).Item1);
            Assert.Equal(1005, Call<int, string>(cb => HomeServices.EditCoverName("nothing", "x", cb)).Item1);
            lock (Backend.Store)
            {
                Assert.Equal("新名字", Backend.Store.FindCourseware(id)["courseware_name"].ToString());
                Assert.Equal(covers[1].cover_url, Backend.Store.FindCourseware(id)["thum_url"].ToString());
            }
        }

        /// <summary>H5: the banner ads with their images and texts.</summary>
        [Fact]
        public void H5_Banners()
        {
            UseBackend();
            List<BannerModel> banners = Ok<List<BannerModel>>((ok, err) => HomeServices.HomeBanner(ok, err));
            Assert.Equal(Backend.AssetsUrl + "/img/red.png", banners[0].url);
            Assert.Equal(new[] { "新绘本上线|快来看看", "每日推荐", "春天的故事" }, banners.Select(b => b.content));
        }

        /// <summary>H6: copy a book to the user, open its detail, collect and uncollect it, delete it; kindergarten space.</summary>
        [Fact]
        public void H6_CopyBrowseCollectDelete()
        {
            UseBackend();
            HomeServices.OnUserChange(true);
            int userId = SignIn().user_id;
            Assert.Equal((EnumLoadState.OK, 0), Load(cb => HomeServices.LoadCourseware(userId, 1, cb, -1)));
            RecCoursewareModel copy = Ok<RecCoursewareModel>((ok, err) => HomeServices.CopyCourseware("2024seeddeck0001", userId, ok, err, -1));
            Assert.NotEqual("2024seeddeck0001", copy.courseware_id);
            Assert.Equal(copy.courseware_id, HomeServices.CoursewareDic[-1].data.Single().courseware_id);

            Assert.Equal((0, "Completed"), Call<int, string>(cb => HomeServices.BrowseCourseware(copy.courseware_id, cb)));
            Assert.Equal(2, HomeServices.CurrentCM.page_list.data.Count);
            Assert.DoesNotContain("2024seedpage0001", HomeServices.CurrentCM.page_ids);

            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedCM(copy.courseware_id, cb)).Item1);
            Assert.Equal(EnumLoadState.OK, Load(cb => HomeServices.LoadCollectCourseware(userId, 1, cb)).Item1);
            Assert.Contains(HomeServices.CollectList.data, c => c.courseware_id == copy.courseware_id);
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedCM(copy.courseware_id, cb, 0)).Item1);
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedVideo("7", cb)).Item1);
            lock (Backend.Store)
            {
                Assert.DoesNotContain(Backend.Store.Collections, c => c.Id == copy.courseware_id);
                Assert.Contains(Backend.Store.Collections, c => c.Kind == "video" && c.Id == "7");
            }

            Assert.Equal(0, Call<int, string>(cb => HomeServices.DeleteCourseware(copy.courseware_id, cb, -1)).Item1);
            Assert.Empty(HomeServices.CoursewareDic[-1].data);
            Assert.Equal(1005, Call<int, string>(cb => HomeServices.DeleteCourseware(copy.courseware_id, cb, -1)).Item1);

            KindergartenModel kg = Ok<KindergartenModel>((ok, err) => HomeServices.KindergartenRecommend(1, ok, err, true));
            Assert.Equal(new[] { "小猫钓鱼" }, kg.book.Select(b => b.courseware_name));
            Assert.Equal(new[] { "认识颜色" }, kg.course.Select(c => c.courseware_name));
        }
    }
}
