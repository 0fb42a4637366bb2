namespace WxClient.Common
{
    /// <summary>
    /// 这是用于批量导出的企业微信的用户。请严格按照以下的顺序，存储《姓名》、《账号》、《微信号》、《手机号》、《邮箱》、《所在部门》、《职位》7个字段 （第一行为表头）
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// <![CDATA[任意字符串，可为空]]>
        /// </summary>
        public string 姓名 { get; set; }
        /// <summary>
        /// <![CDATA[必填，长度为1~64个字符，只能由中文、大小写英文字母、数字、上划线、下划线、@和.组成，且第一个字符必须是中文、大小写字母或数字]]>
        /// </summary>
        public string 帐号 { get; set; }
        /// <summary>
        /// 微信号
        /// </summary>
        public string 微信号 { get; set; }
        /// <summary>
        /// <![CDATA[中国大陆地区请填中国大陆手机号；非中国大陆地区请填日本/中国香港/挪威等注册过对应地区微信的手机号，详细见类型表。必填留空，非必填可不填。]]>
        /// </summary>
        public string 手机号 { get; set; }
        /// <summary>
        /// <![CDATA[如需开启微信用户邮箱组织邀请，此参数必填，中国大陆地区邮箱需要以.cn/.com结尾。字符限制为6-64个字符]]>
        /// </summary>
        public string 邮箱 { get; set; }
        /// <summary>
        /// 所在部门，最多支持80个部门，英文逗号（,）分隔
        /// </summary>
        public string 所在部门 { get; set; }
        /// <summary>
        /// 任意字符串，可为空
        /// </summary>
        public string 职位 { get; set; }
    }
}
