/*
 * Gives the corp-wide setting, only the CorpID, taken from the first column of the first row of
 * weixin_basic.
 */
using System;

namespace MyHRBLL.M
{
    /// <summary>
    /// 企业微信的全局设置
    /// </summary>
    public class WeiXinGlobal
    {
        /// <summary>
        /// 企业微信的基本设置，读自weixin_basic
        /// </summary>
        public static WeiXinBasic WeiXinBasic
        {
            // Queries again on every read; Convert.ToString turns a null result into an empty
            // string.
            get
            {
                return new WeiXinBasic()
                {
                    CorpID = Convert.ToString(new MyHRDAL.THRDAL().ExecuteScalar("select CorpID from weixin_basic"))
                };
            }
        }
    }

    /// <summary>
    /// 企业微信的基本设置
    /// </summary>
    public class WeiXinBasic
    {
        /// <summary>
        /// 企业ID
        /// </summary>
        public string CorpID { get; set; }
    }
}
