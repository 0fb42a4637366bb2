namespace WxClient.Model
{
    /// <summary>
    /// Department record; unlike UserModel, its 排序 is an int rather than a string.
    /// </summary>
    public class DeptModel
    {

        /// <summary>
        /// 部门名称
        /// </summary>
        public string 部门名称 { get; set; }
        /// <summary>
        /// 部门ID
        /// </summary>
        public string 部门ID { get; set; }
        /// <summary>
        /// 父部门ID
        /// </summary>
        public string 父部门ID { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int 排序 { get; set; }
    }
}
