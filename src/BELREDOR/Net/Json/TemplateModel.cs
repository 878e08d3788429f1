namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 模板：打开时先复制 courseware_id 指向的课件
    /// </summary>
    public class TemplateModel : RecCoursewareModel
    {
    }
}
