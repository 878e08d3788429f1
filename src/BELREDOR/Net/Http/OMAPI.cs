/*
 * A Unity asset that holds the network settings: the active server state, one host per state, the
 * share, order and pay hosts, the MQTT broker, and one endpoint path per server call. It has no
 * logic of its own. Every value comes from the asset, and the Header attributes only group the
 * fields in the Inspector.
 */
using UnityEngine;

namespace BELREDOR.Net.Http
{
    /// <summary>
    /// API settings asset (Resources/Config/OMAPI). apiState picks the web site that Config.Url
    /// puts before each endpoint path, so hosts end with '/' and paths do not start with one.
    /// States from ABTest on are online and sign in with OAuth tokens from tokenWebSite.
    /// </summary>
    public class OMAPI : ScriptableObject
    {
        public APIState apiState;

        [Header("Hosts")]
        public string localWebSite;
        /// <summary>
        /// These are the state hosts, running from local to production. apiState chooses among
        /// them.
        /// </summary>
        public string devWebSite;
        public string testWebSite;
        public string abTestWebSite;
        public string productWebSite;
        public string tokenWebSite;
        /// <summary>
        /// The share host comes as a test and a production pair, apart from the API hosts.
        /// </summary>
        public string testShareHost;
        public string productShareHost;
        public string orderWebSite;
        public string payWebSite;

        [Header("MQTT")]
        public string mqttHost;
        /// <summary>
        /// This is the port paired with mqttHost. It is 0 if the asset leaves it unset.
        /// </summary>
        public int mqttPort;

        [Header("User")]
        public string userRegister;
        public string userPassLogin;
        public string userSMSLogin;
        public string smsCode;
        public string resetPassword;
        public string changePassword;
        public string userInfo;
        public string modifyUserInfo;

        [Header("Courseware")]
        public string coursewareInfo;
        public string courseware;
        public string page;
        /// <summary>
        /// pageSave is the path CoursewareHelper posts a page's JSON to, in the form field page.
        /// </summary>
        public string pageSave;
        public string homeBanner;
        public string homeRecommend;
        public string homeUserSpace;
        public string homeKGSpace;
        public string homeCoursewareList;
        public string homeVideoList;
        public string homeSeletedCM;
        public string homeSeletedVideo;
        /// <summary>
        /// The caller appends the query parameters: courseware_id for both paths, plus user_id for
        /// the copy.
        /// </summary>
        public string copyCourseware;
        public string deleteCourseware;
        public string templateList;
        public string coverList;
        public string coverEdit;

        [Header("Activity")]
        public string activityInfo;
        public string activityWork;
        public string activityVideo;

        [Header("ElmeTor")]
        public string ossConfig;
        public string feedback;
        public string version;
        public string effectList;
        public string categoryList;
        public string themeList;
        public string themeMaterialList;
        public string colorList;
        public string textboxList;
        public string graffitiList;
        public string search;
        public string relationList;
        public string dynamicList;
        public string dynamicInfo;
        public string dynamicCategoryInfo;
        public string collectMaterial;
        public string getCollectionMaterial;
        public string userUpload;
        public string getMyUpload;
        public string delUserMaterial;
        public string editorMaterial;

        /// <summary>
        /// The Alipay callback address is the only entry under Pay.
        /// </summary>
        [Header("Pay")]
        public string aliPayCallback;
    }
}
