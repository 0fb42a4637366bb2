/*
 * Defines plain data classes for WeChat Work messages, OAuth2 login, tags and members, whose
 * lowercase member names are written in the style of the service's JSON fields. The member classes
 * build on UserInfo: UpUser adds an enable flag, GetUser adds reply status fields, and UserList
 * returns a list of UserInfo.
 */
namespace WxHelper.Model
{
    public class text
    {
        //文本消息
        public string content { get; set; }
    }
    public class SystemMsg
    {
        public string errcode { get; set; }
        public string errmsg { get; set; }
        /// <summary>
        /// errcode is text here, and invaliduser holds the reply's value as one string.
        /// </summary>
        public string invaliduser { get; set; }
    }

    //OAuth2 授权登录
    public class OAuth2
    {
        public string appid { get; set; }
        public string redirect_uri { get; set; }
        public string response_type { get; set; }
        public string scope { get; set; }
        public string state { get; set; }
    }
    public class OAuth2User
    {
        public string UserId { get; set; }
        public string DeviceId { get; set; }
    }


    /// <summary>
    /// 添加标签
    /// </summary>
    public class CreateTag
    {
        /// <summary>
        /// These are public fields rather than properties, unlike most classes in this file.
        /// </summary>
        public string tagname;

    }

    /// <summary>
    /// 更新标签
    /// </summary>
    public class Tag : CreateTag
    {
        /// <summary>
        /// Tag adds tagid to the inherited tagname, so an update carries both.
        /// </summary>
        public string tagid;
    }
    /// <summary>
    /// 增加标签成员
    /// </summary>
    public class UserTag
    {
        public string tagid;
        /// <summary>
        /// userlist holds the member ids to add under tagid.
        /// </summary>
        public string[] userlist;
    }

    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        public UserInfo()
        {
            // Creates an empty extattr, so a new instance never has a null extattr, though its
            // attrs array starts as null.
            this.extattr = new extattr();
        }
        public string userid { get; set; }
        public string name { get; set; }
        /// <summary>
        /// An array, so one member can list several department ids.
        /// </summary>
        public int[] department { get; set; }
        public string position { get; set; }
        public string mobile { get; set; }
        public int gender { get; set; }
        public string tel { get; set; }
        public string email { get; set; }
        public string weixinid { get; set; }
        public extattr extattr { get; set; }
    }

    /// <summary>
    /// 更新成员
    /// </summary>
    public class UpUser : UserInfo
    {
        /// <summary>
        /// enable is an int flag added to the inherited member fields.
        /// </summary>
        public int enable { get; set; }

    }

    /// <summary>
    /// 读取成员
    /// </summary>
    public class GetUser : UserInfo
    {
        /// <summary>
        /// GetUser mixes the reply's status fields, with errcode and errmsg as strings, with the
        /// member data it inherits.
        /// </summary>
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string status { get; set; }
        public string avatar { get; set; }
    }
    /// <summary>
    /// 扩展属性
    /// </summary>
    public class extattr
    {
        /// <summary>
        /// A public field holding the attribute name and value pairs.
        /// </summary>
        public attrs[] attrs;
    }
    /// <summary>
    /// 扩展属性项
    /// </summary>
    public class attrs
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    /// <summary>
    /// 获取简单列表
    /// </summary>
    public class simplelist
    {
        /// <summary>
        /// All three filters are strings, so numeric and flag values are sent as text.
        /// </summary>
        public string department_id { get; set; }
        public string fetch_child { get; set; }
        public string status { get; set; }
    }
    /// <summary>
    /// 获取用户身份
    /// </summary>
    public class GetUserInfo
    {
        public string UserId { get; set; }
        public string DeviceId { get; set; }

    }

    /// <summary>
    /// 成员列表返回消息
    /// </summary>
    public class UserList
    {
        public string errcode { get; set; }

        public string errmsg { get; set; }
        /// <summary>
        /// Each entry uses UserInfo, so reply-only fields such as avatar and status are not kept
        /// here.
        /// </summary>
        public System.Collections.Generic.List<UserInfo> userlist { get; set; }
    }
    /// <summary>
    /// 批量删除成员
    /// </summary>
    public class Useridlist
    {
        /// <summary>
        /// A public field holding the member ids to delete.
        /// </summary>
        public string[] useridlist;
    }
}
