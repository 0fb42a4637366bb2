using System.Collections.Generic;

namespace WxHelper.Model
{
    /// <summary>
    /// Department list reply; errcode is a string, so compare it as text.
    /// </summary>
    public class DepartmentList
    {
        /// <summary>
        /// 返回码
        /// </summary>
        public string errcode { get; set; }

        /// <summary>
        /// 对返回码的文本描述
        /// </summary>
        public string errmsg { get; set; }

        /// <summary>
        /// 部门列表数据。以部门的order字段从小到大排列
        /// </summary>
        public List<Department> department { get; set; }
    }
}
