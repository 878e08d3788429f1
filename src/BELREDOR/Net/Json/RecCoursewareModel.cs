namespace BELREDOR.Net.Json
{
    /// <summary>
    /// A deck as listed on the home page.
    /// </summary>
    public class RecCoursewareModel : BaseJson
    {
        public string courseware_id;
        public string courseware_name;
        public string thum_url;
    }
}
