/*
 * Wraps the WeChat Work batch (asynchronous job) endpoints and defines the data shapes they send
 * and receive. An AsynHelper holds one access token, set by Create from the caller or from
 * Common.GetToken, and every call method puts that token into the query string of its request.
 * Callers post a prepared body to invite, sync or replace members or departments and get back a
 * job reply shaped like AsynCallbackMsg. They later pass its jobid to Getresult, whose reply
 * matches GetresultInfo or one of its typed subclasses. Three of the calls can be routed through a
 * proxy base address instead of the public host.
 */
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
namespace WxHelper.Common
{
    public class AsynHelper
    {
        /// <summary>
        /// Read each time a request URL is built, so changing it affects every later call on the
        /// same instance.
        /// </summary>
        public string AccessToken { get; set; }
        /// <summary>
        /// 创建asynHelper，并获取access_token
        /// </summary>
        /// <param name="accessToken">access_token可以指定，如果为空则实时获取</param>
        /// <returns></returns>
        public static AsynHelper Create(string accessToken = null)
        {
            // A null argument fetches a token through Common.GetToken with no agent, which uses
            // the secret stored in weixin_basic. An empty string is not null, so it is kept as the
            // token.
            return new AsynHelper
            {

                AccessToken = accessToken ?? Common.GetToken(null)

            };
        }
        #region
        /// <summary>
        /// 异步邀请成员使用
        /// </summary>
        /// <param name="data">请求数据</param>
        /// <returns></returns>
        public string Inviteuser(string data)
        {
            // The body is posted unchanged, encoded as UTF-8, and the raw response text is
            // returned unparsed, so errors show up only inside that text.
            var url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/batch/inviteuser?access_token={0}", AccessToken);
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {

                URL = url,//URL     必需项    
                PostEncoding = Encoding.UTF8,//Post的数据格式默认为UTF-8    
                Method = "POST",//URL     可选项 默认为Get   
                Postdata = data,//Post的数据        可选项默认为空  
            };
            //得到HTML代码
            return http.GetHtml(item).Html;

        }
        /// <summary>
        /// 增量更新成员
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Syncuser(string data)
        {
            // Same request shape as Inviteuser but to the syncuser endpoint; this method has no
            // proxy option.
            var url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/batch/syncuser?access_token={0}", AccessToken);
            HttpHelper http = new HttpHelper();
            HttpItem item = new HttpItem()
            {

                URL = url,//URL     必需项    
                PostEncoding = Encoding.UTF8,//Post的数据格式默认为UTF-8    
                Method = "POST",//URL     可选项 默认为Get   
                Postdata = data,//Post的数据        可选项默认为空  
            };
            //得到HTML代码
            return http.GetHtml(item).Html;

        }
        /// <summary>
        /// 全量覆盖成员
        /// </summary>
        /// <param name="data"></param>
        /// <param name="proxyAddress">代理服务地址</param>
        /// <returns></returns>
        public string Replaceuser(string data, string proxyAddress = "")
        {
            var url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/batch/replaceuser?access_token={0}", AccessToken);
            // The proxy replaces the public host only when it is non-empty and passes IsUrl; any
            // other value leaves the request on the public host without any error.
            if (!string.IsNullOrEmpty(proxyAddress) && IsUrl(proxyAddress))
            {
                // One trailing slash is dropped so the base and path join with a single slash:
                // base "x/" becomes "x" and the URL is "x/cgi-bin/batch/replaceuser?...". Only one
                // slash is removed, so a base ending in "//" still keeps one.
                if (proxyAddress.Substring(proxyAddress.Length - 1, 1) == @"/")
                {
                    proxyAddress = proxyAddress.Substring(0, proxyAddress.Length - 1);
                }
                // Placeholder {1} is the proxy base and {0} the token, so the argument order
                // differs from the order in the text.
                url = string.Format("{1}/cgi-bin/batch/replaceuser?access_token={0}", AccessToken, proxyAddress);
            }
            //得到HTML代码
            return HttpHelper.Post(url, data);

        }
        /// <summary>
        /// 全量覆盖部门
        /// </summary>
        /// <param name="data">请求数据</param>
        /// <param name="proxyAddress">代理服务地址</param>
        /// <returns></returns>
        public string Replaceparty(string data, string proxyAddress = "")
        {
            // Same flow as Replaceuser, including the IsUrl check and the single trailing-slash
            // trim, but for the replaceparty endpoint.
            var url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/batch/replaceparty?access_token={0}", AccessToken);
            if (!string.IsNullOrEmpty(proxyAddress) && IsUrl(proxyAddress))
            {
                if (proxyAddress.Substring(proxyAddress.Length - 1, 1) == @"/")
                {
                    proxyAddress = proxyAddress.Substring(0, proxyAddress.Length - 1);
                }
                url = string.Format("{1}/cgi-bin/batch/replaceparty?access_token={0}", AccessToken, proxyAddress);
            }
            //得到HTML代码
            return HttpHelper.Post(url, data);

        }
        /// <summary>
        /// 获取任务结果
        /// </summary>
        /// <param name="jobid">异步任务id</param>
        /// <param name="proxyAddress">代理服务地址</param>
        /// <returns></returns>
        public string Getresult(string jobid, string proxyAddress = "")
        {
            // jobid is inserted into the query string exactly as given, with no URL encoding.
            var url = string.Format("https://qyapi.weixin.qq.com/cgi-bin/batch/getresult?access_token={0}&jobid={1}", AccessToken, jobid);
            // Here any non-empty proxy is used without the IsUrl check that the replace methods
            // apply.
            if (!string.IsNullOrEmpty(proxyAddress))
            {
                // The non-empty check above keeps Length - 1 from going negative.
                if (proxyAddress.Substring(proxyAddress.Length - 1, 1) == @"/")
                {
                    proxyAddress = proxyAddress.Substring(0, proxyAddress.Length - 1);
                }
                url = string.Format("{2}/cgi-bin/batch/getresult?access_token={0}&jobid={1}", AccessToken, jobid, proxyAddress);
            }
            //得到HTML代码
            return HttpHelper.Get(url, false);

        }




        /// <summary>
        /// 测试是url
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private bool IsUrl(string str)
        {
            try
            {
                string Url = @"^http(s)?://([\w-]+\.)*[\w-]+(:\d+)?(/[\w- ./?%&=]*)?$";
                return Regex.IsMatch(str, Url);
            }
            catch
            {
                // A null input makes Regex.IsMatch throw ArgumentNullException, which ends up here
                // as false.
                return false;
            }
        }


        #endregion
    }


    /// <summary>
    /// 异步接口结果回调参数
    /// </summary>
    public class AsynCallback
    {
        /// <summary>
        /// Callback settings carried with a job request: the url plus the token and encodingaeskey
        /// that go with it.
        /// </summary>
        public string url { get; set; }
        public string token { get; set; }
        public string encodingaeskey { get; set; }
    }
    /// <summary>
    /// 异步任务成员接口/覆盖用户
    /// </summary>
    public class AsynUser
    {
        /// <summary>
        /// 是否邀请新创建的成员使用企业微信, 默认为true，值为false时不邀 请或者对于邀请失败的用户不会再自动重试，需要通过开通实 名/企业会员成功后企业发送“邀请加入企业”消息才能重新触发权限邀请
        /// </summary>
        public bool to_invite { get; set; }

        /// <summary>
        /// media_id refers to media already uploaded to the service; callback is optional extra
        /// settings.
        /// </summary>
        public string media_id { get; set; }
        public AsynCallback callback { get; set; }
    }
    /// <summary>
    /// 异步任务部门接口/覆盖用户
    /// </summary>
    public class AsynDept
    {
        /// <summary>
        /// Same shape as AsynUser without to_invite.
        /// </summary>
        public string media_id { get; set; }
        public AsynCallback callback { get; set; }
    }
    /// <summary>
    /// 邀请成员关注
    /// </summary>
    public class InviteuserModel
    {
        /// <summary>
        /// 成员ID列表, 最多支持1000个。
        /// </summary>
        public string touser { get; set; }
        /// <summary>
        /// 部门ID列表，最多支持100个
        /// </summary>
        public string toparty { get; set; }
        /// <summary>
        /// 标签ID列表，最多支持100个
        /// </summary>
        public string totag { get; set; }
        /// <summary>
        /// 非必须,3种类型: 1.符合通讯录保护 2.该邀请入口仅企业安装应用使用 3该邀请入口仅以下类型第三方应用使用：a.专属应用 b.第三方企业将应用分享至下游企业后，该应用在下游企业的 邀请人参数。
        /// </summary>
        public string invite_tips { get; set; }
        /// <summary>
        /// 非必须,成员接收消息后的状态更新或创建，企业可以用来更新本地数据状 态。目前先支持创建成员(create_user)
        /// </summary>
        public AsynCallback callback { get; set; }
    }



    /// <summary>
    /// 异步任务返回消息
    /// //增量更新成员 覆盖成员 覆盖部门
    /// </summary>
    public class AsynCallbackMsg
    {
        /// <summary>
        /// errcode is text here but an int in GetresultInfo, so comparisons must use the matching
        /// form, "0" versus 0.
        /// </summary>
        public string errcode { get; set; }
        public string errmsg { get; set; }
        public string jobid { get; set; }

    }
    /// <summary>
    /// 异步任务返回消息
    /// //如果任务完成
    /// </summary>
    public class GetresultInfo
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
        public int status { get; set; }
        /// <summary>
        /// sync_user / replace_user /
        /// replace_party /invite_user
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// total is kept as text while percentage and remaintime are ints.
        /// </summary>
        public string total { get; set; }
        public int percentage { get; set; }
        public int remaintime { get; set; }
    }
    /// <summary>
    /// 异步任务返回消息
    /// //邀请成员结果
    /// </summary>
    public class invite_userGetresultInfo : GetresultInfo
    {
        /// <summary>
        /// Adds the per-user results of an invite job to the shared status fields.
        /// </summary>
        public List<resultNvite_User> result { get; set; }
    }
    /// <summary>
    /// 异步任务返回消息
    /// //邀请成员结果项
    /// </summary>
    public class resultNvite_User
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
        public int invitetype { get; set; }
        public string userid { get; set; }
    }
    /// <summary>
    /// 异步任务返回消息
    /// //增量更新成员结果
    /// </summary>
    public class sync_userGetresultInfo : GetresultInfo
    {
        /// <summary>
        /// Adds the per-user results of a member sync job.
        /// </summary>
        public List<resultSync_User> result { get; set; }
    }

    /// <summary>
    /// 异步任务返回消息
    /// //增量更新成员结果
    /// </summary>
    public class resultSync_User
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
        public string userid { get; set; }

    }
    /// <summary>
    /// 异步任务返回消息
    /// //覆盖部门结果
    /// </summary>
    public class replace_partyGetresultInfo : GetresultInfo
    {
        /// <summary>
        /// Adds the per-department results of a replace-party job; each item carries its partyid
        /// and action code.
        /// </summary>
        public List<resultParty> result { get; set; }
    }

    /// <summary>
    /// 异步任务返回消息
    /// //覆盖部门结果项
    /// </summary>
    public class resultParty
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
        public int action { get; set; }
        public int partyid { get; set; }

    }
}
