namespace WxHelper.Model
{
    /// <summary>
    /// 创建部门实体类
    /// </summary>
    public class CreateDepartment
    {
        /// <summary>
        /// 部门名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 父部门id。根部门id为1
        /// </summary>
        public string parentid { get; set; }

        /// <summary>
        /// 在父部门中的次序值。order值小的排序靠前。
        /// </summary>
        public string order { get; set; }
    }
}
