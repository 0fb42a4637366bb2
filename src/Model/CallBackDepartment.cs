namespace WxHelper.Model
{
    /// <summary>
    /// 返回的部门实体类
    /// </summary>
    public class CallBackDepartment
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string errcode { get; set; }

        /// <summary>
        /// 对返回码的文本描述内容
        /// </summary>
        public string errmsg { get; set; }

        /// <summary>
        /// 创建的部门id
        /// </summary>
        public int id { get; set; }
    }
}
