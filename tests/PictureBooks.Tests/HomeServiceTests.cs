/*
 * Runs one user's courseware through the home service against the test backend: load the user's
 * list, copy a seeded deck into it, open the copy, collect and uncollect it, delete it twice, then
 * fetch kindergarten recommendations. Later assertions read the service's shared state
 * (CoursewareDic, CurrentCM, CollectList) left by earlier calls, so the steps depend on this
 * order.
 */
using System.Linq;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.PB;
using BELREDOR.Service;
using Xunit;

namespace PictureBooks.Tests
{
    public class HomeServiceTests : ServiceTest
    {
        /// <summary>H6: copy a book to the user, open its detail, collect and uncollect it, delete it; kindergarten space.</summary>
        [Fact]
        public void H6_CopyBrowseCollectDelete()
        {
            UseBackend();
            HomeServices.OnUserChange(true);
            int userId = SignIn().user_id;
            // Loads the user's first page under key -1, so the copy and the delete below have a
            // CoursewareDic[-1] entry to change.
            Assert.Equal((EnumLoadState.OK, 0), Call<EnumLoadState, int>(cb => HomeServices.LoadCourseware(userId, 1, cb, -1)));
            // The copy gets a fresh id; it is not the seeded deck's id.
            RecCoursewareModel copy = Ok<RecCoursewareModel>((ok, err) => HomeServices.CopyCourseware("2024seeddeck0001", userId, ok, err, -1));
            Assert.NotEqual("2024seeddeck0001", copy.courseware_id);
            // Single proves the copy is the one and only book in the user's list, so that list was
            // empty before the copy.
            Assert.Equal(copy.courseware_id, HomeServices.CoursewareDic[-1].data.Single().courseware_id);

            Assert.Equal((0, "Completed"), Call<int, string>(cb => HomeServices.BrowseCourseware(copy.courseware_id, cb)));
            Assert.Equal(2, HomeServices.CurrentCM.page_list.data.Count);
            // The copy's pages get their own ids, so no page id of the seeded deck carries over.
            Assert.DoesNotContain("2024seedpage0001", HomeServices.CurrentCM.page_ids);

            // Without a third argument this collects the book; the call below with 0 uncollects
            // it.
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedCM(copy.courseware_id, cb)).Item1);
            // A failed first load of the collection leaves it to the next load.
            string list = Config.API.homeCoursewareList;
            // An endpoint the backend does not serve makes the first collection load fail; the
            // finally block restores the path even if the assertion throws.
            Config.API.homeCoursewareList = "api/v2/nothing";
            try
            {
                Assert.Equal(EnumLoadState.Fail, Call<EnumLoadState, int>(cb => HomeServices.LoadCollectCourseware(userId, 1, cb)).Item1);
            }
            finally
            {
                Config.API.homeCoursewareList = list;
            }
            Assert.Equal(EnumLoadState.OK, Call<EnumLoadState, int>(cb => HomeServices.LoadCollectCourseware(userId, 1, cb)).Item1);
            Assert.Contains(HomeServices.CollectList.data, c => c.courseware_id == copy.courseware_id);
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedCM(copy.courseware_id, cb, 0)).Item1);
            Assert.Equal(0, Call<int, string>(cb => HomeServices.SetMySelectedVideo("7", cb)).Item1);
            // The store is read under its lock, as everywhere else in these tests.
            lock (Backend.Store)
            {
                Assert.DoesNotContain(Backend.Store.Collections, c => c.Id == copy.courseware_id);
                Assert.Contains(Backend.Store.Collections, c => c.Kind == "video" && c.Id == "7");
            }

            Assert.Equal(0, Call<int, string>(cb => HomeServices.DeleteCourseware(copy.courseware_id, cb, -1)).Item1);
            Assert.Empty(HomeServices.CoursewareDic[-1].data);
            // Deleting the same id again answers 1005, and the list's total stays at 0.
            Assert.Equal(1005, Call<int, string>(cb => HomeServices.DeleteCourseware(copy.courseware_id, cb, -1)).Item1);
            Assert.Equal(0, HomeServices.CoursewareDic[-1].total);

            KindergartenModel kg = Ok<KindergartenModel>((ok, err) => HomeServices.KindergartenRecommend(1, ok, err, true));
            Assert.Equal(new[] { "小猫钓鱼" }, kg.book.Select(b => b.courseware_name));
            Assert.Equal(new[] { "认识颜色" }, kg.course.Select(c => c.courseware_name));
        }
    }
}
