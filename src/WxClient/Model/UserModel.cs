namespace WxClient.Model
{
    /// <summary>
    /// Staff record in WxClient.Model, separate from the seven-column UserModel in WxClient.Common.
    /// Every field is a string, 排序 and 禁用 included, so CsvHelper writes them as plain text without
    /// its numeric formatting.
    /// </summary>
    public class UserModel
    {

        /// <summary>
        /// 姓名
        /// </summary>
        public string 姓名 { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string 帐号 { get; set; }
        /// <summary>
        /// 微信号
        /// </summary>
        public string 微信号 { get; set; }
        /// <summary>
        /// 手机号
        /// </summary>
        public string 手机号 { get; set; }
        /// <summary>
        /// 邮箱
        /// </summary>
        public string 邮箱 { get; set; }

        /// <summary>
        /// 企业邮箱
        /// </summary>
        public string 企业邮箱 { get; set; }
   

        /// <summary>
        /// 所在部门
        /// </summary>
        public string 所在部门 { get; set; }
        /// <summary>
        /// 职位
        /// </summary>
        public string 职位 { get; set; }

        /// <summary>
        /// 座机
        /// </summary>
        public string 座机 { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public string 性别 { get; set; }
        /// <summary>
        /// 别名
        /// </summary>
        public string 别名 { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string 地址 { get; set; }
        /// <summary>
        /// 是否部门内领导
        /// </summary>
        public string 是否部门内领导 { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public string 排序 { get; set; }

        /// <summary>
        /// 禁用
        /// </summary>
        public string 禁用 { get; set; }






    }
}
