/*
 * Turns a WeChat error code and message into an exception. Both constructors copy the pair, one of
 * them from a BasicResult, and Message returns ErrMsg, so handlers and logs show the server's
 * text.
 */
using System;

namespace WxHelper.Common
{
    public class WxException : ApplicationException
    {
        public WxException(int errCode,string errMsg)
        {
            ErrCode = errCode;
            ErrMsg = errMsg;
        }

        /// <summary>
        /// A null ret throws NullReferenceException here.
        /// </summary>
        public WxException(BasicResult ret)
        {
            ErrCode = ret.ErrCode;
            ErrMsg = ret.ErrMsg;
        }

        public int ErrCode
        {
            get; private set;
        } 

        public string ErrMsg
        {
            get; private set;
        }

        /// <summary>
        /// The base constructor receives no message, so this override supplies Message from ErrMsg.
        /// </summary>
        public override string Message
        {
            get
            {
                return ErrMsg;
            }
        }



    }
}
