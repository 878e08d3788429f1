/*
 * A library or category asset that can become an image or dynamic element.
 */
namespace BELREDOR.Net.Json
{
    /// <summary>
    /// 分类或素材库中的素材。asset_type 2 为动态素材(task_id)，其余为图片(oss_id)；scale、
    /// min_scale、max_scale 为数字字符串
    /// </summary>
    public class CategoryAssetModel : UserAssetModel
    {
        public int category_id;
        public int asset_type;
        public int theme_type;
        public string oss_id;
        public int task_id;
        public string scale;
        public string min_scale;
        public string max_scale;
        public int sound_id;
        public string sound_url;

        /// <summary>
        /// Answers category_id rather than oss_id or task_id, replacing AssetModel's 0, so callers
        /// through the base type get the category.
        /// </summary>
        public override int GetAssetId()
        {
            return category_id;
        }
    }
}
