namespace WxHelper.Model
{
    /// <summary>
    /// 部门实体类
    /// </summary>
    public class Department : CreateDepartment
    {
        /// <summary>
        /// 部门id
        /// </summary>
        public string id { get; set; }
    }
}
