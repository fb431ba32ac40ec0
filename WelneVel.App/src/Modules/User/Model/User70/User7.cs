/*
 * Models a user profile read from JSON with snake_case keys. It holds identity and platform codes,
 * contact and card data, time and status numbers, an avatar, address codes, subject and title, and
 * two lists of organisation memberships. User7Org describes one membership in either list: the
 * organisation, its top organisation and school, and the user's type there.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.User70
{
    public class User7
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("union_user_id")]
        public string UnionUserId { get; set; }

        [JsonProperty("platform_code")]
        public string PlatformCode { get; set; }

        [JsonProperty("v_platform_code")]
        public string VPlatformCode { get; set; }

        [JsonProperty("account")]
        public string Account { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("nick_name")]
        public string NickName { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// Birthdate is an int, so a missing key leaves 0 and a JSON number beyond int range cannot
        /// be read into it.
        /// </summary>
        [JsonProperty("birthdate")]
        public int Birthdate { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("card_type")]
        public int CardType { get; set; }

        [JsonProperty("card_code")]
        public string CardCode { get; set; }

        /// <summary>
        /// Createtime and Updatetime are ints here but strings in User7Org, so the same keys are
        /// read as different types in the two classes.
        /// </summary>
        [JsonProperty("createtime")]
        public int Createtime { get; set; }

        [JsonProperty("updatetime")]
        public int Updatetime { get; set; }

        /// <summary>
        /// Status, Source and Flag are raw ints; this class attaches no meaning to their values.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("source")]
        public int Source { get; set; }

        [JsonProperty("flag")]
        public int Flag { get; set; }

        /// <summary>
        /// The avatar key fills a nested Avatar7 object.
        /// </summary>
        [JsonProperty("avatar")]
        public Avatar7 Avatar7 { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("province_code")]
        public string ProvinceCode { get; set; }

        [JsonProperty("city_code")]
        public string CityCode { get; set; }

        [JsonProperty("area_code")]
        public string AreaCode { get; set; }

        /// <summary>
        /// UserBind and UserFamily are List&lt;object&gt;, so their elements have no fixed shape
        /// here.
        /// </summary>
        [JsonProperty("user_bind")]
        public List<object> UserBind { get; set; }

        [JsonProperty("user_family")]
        public List<object> UserFamily { get; set; }

        /// <summary>
        /// 单位机构列表
        /// </summary>
        [JsonProperty("user_org")]
        public List<User7Org> UserOrgList { get; set; }

        /// <summary>
        /// 根单位列表
        /// </summary>
        [JsonProperty("user_top_org")]
        public List<User7Org> UserTopOrgList { get; set; }

        [JsonProperty("technical_title_id")]
        public string TechnicalTitleId { get; set; }

        [JsonProperty("technical_title_name")]
        public string TechnicalTitleName { get; set; }

        [JsonProperty("subject_period")]
        public string SubjectPeriod { get; set; }

        [JsonProperty("subject_id")]
        public string SubjectId { get; set; }

        [JsonProperty("subject_name")]
        public string SubjectName { get; set; }

        [JsonProperty("im_user_id")]
        public string ImUserId { get; set; }

        [JsonProperty("init_user_type")]
        public string InitUserType { get; set; }

        /// <summary>
        /// LastTopOrgId and LastTopOrgName are flat fields beside UserTopOrgList; nothing here
        /// checks that they name an entry in that list.
        /// </summary>
        [JsonProperty("last_top_org_id")]
        public string LastTopOrgId { get; set; }

        [JsonProperty("last_top_org_name")]
        public string LastTopOrgName { get; set; }

        [JsonProperty("last_user_type")]
        public string LastUserType { get; set; }

        [JsonProperty("platform_name")]
        public string PlatformName { get; set; }

        [JsonProperty("v_platform_name")]
        public string VPlatformName { get; set; }

        [JsonProperty("usession_id")]
        public string UsessionId { get; set; }
    }

    /// <summary>
    /// One entry of UserOrgList or UserTopOrgList. Every field except Attr is a string, including
    /// createtime and display_order, and Attr is object, so any JSON value fits there.
    /// </summary>
    public class User7Org
    {
        [JsonProperty("attr")]
        public object Attr { get; set; }

        [JsonProperty("org_id")]
        public string OrgId { get; set; }

        [JsonProperty("org_type")]
        public string OrgType { get; set; }

        [JsonProperty("user_type")]
        public string UserType { get; set; }

        [JsonProperty("createtime")]
        public string Createtime { get; set; }

        [JsonProperty("top_org_id")]
        public string TopOrgId { get; set; }

        [JsonProperty("updatetime")]
        public string Updatetime { get; set; }

        /// <summary>
        /// DisplayOrder is text, so an ordinal string sort would put "10" before "9".
        /// </summary>
        [JsonProperty("display_order")]
        public string DisplayOrder { get; set; }

        [JsonProperty("org_name")]
        public string OrgName { get; set; }

        [JsonProperty("top_org_name")]
        public string TopOrgName { get; set; }

        [JsonProperty("top_school_id")]
        public string TopSchoolId { get; set; }

        [JsonProperty("top_school_name")]
        public string TopSchoolName { get; set; }
    }
}
