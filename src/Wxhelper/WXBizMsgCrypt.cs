/*
 * Checks and opens callback payloads with the token, EncodingAESKey and CorpID fixed at
 * construction. Both public methods recompute the signature over the encrypted text and decrypt
 * only when it matches. Every step returns its error code as soon as it fails, and the ref output
 * is written only on full success.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace WxHelper.Wxhelper
{
    /// <summary>
    /// 企业微信回调的验证与解密：签名为token、timestamp、nonce、密文排序拼接后的SHA1；
    /// 密文为AES-256-CBC（密钥为EncodingAESKey+"="的Base64解码，IV为密钥前16字节，PKCS#7补位到32字节），
    /// 明文为16字节随机数、4字节网络序的消息长度、消息、CorpID。返回0或MsgHelper.GetMsg所列的负数错误码
    /// </summary>
    public class WXBizMsgCrypt
    {
        private readonly string token;
        private readonly string encodingAESKey;
        private readonly string corpId;

        public WXBizMsgCrypt(string token, string encodingAESKey, string corpId)
        {
            this.token = token;
            this.encodingAESKey = encodingAESKey;
            this.corpId = corpId;
        }

        /// <summary>
        /// 验证回调URL，成功时replyEchoStr为解密后的echostr
        /// </summary>
        public int VerifyURL(string msgSignature, string timeStamp, string nonce, string echoStr, ref string replyEchoStr)
        {
            int ret = VerifySignature(msgSignature, timeStamp, nonce, echoStr);
            return ret != 0 ? ret : Decrypt(echoStr, ref replyEchoStr);
        }

        /// <summary>
        /// 验证并解密回调的消息（&lt;xml&gt;&lt;Encrypt/&gt;...&lt;/xml&gt;），成功时msg为消息的明文XML
        /// </summary>
        public int DecryptMsg(string msgSignature, string timeStamp, string nonce, string postData, ref string msg)
        {
            string encrypt;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(postData);
                encrypt = doc.DocumentElement.SelectSingleNode("Encrypt").InnerText;
            }
            catch (Exception)
            {
                // Malformed XML and a missing Encrypt element both land here; a missing element
                // makes SelectSingleNode give null, so InnerText throws.
                return -40002;
            }
            int ret = VerifySignature(msgSignature, timeStamp, nonce, encrypt);
            return ret != 0 ? ret : Decrypt(encrypt, ref msg);
        }

        private int VerifySignature(string msgSignature, string timeStamp, string nonce, string encrypt)
        {
            string[] parts = { token, timeStamp, nonce, encrypt };
            string signature;
            try
            {
                // Ordinal sort keeps the order independent of culture; ToLower makes the hex
                // comparable to a lowercase msg_signature with plain ==.
                Array.Sort(parts, string.CompareOrdinal);
                signature = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(string.Concat(parts)))).ToLower();
            }
            catch (Exception)
            {
                return -40003;
            }
            return signature == msgSignature ? 0 : -40001;
        }

        private int Decrypt(string encrypt, ref string msg)
        {
            byte[] key;
            try
            {
                // A 43-character key plus '=' makes 44 Base64 characters, which is 33 bytes minus
                // one padding byte = 32, the AES-256 size checked next.
                key = Convert.FromBase64String(encodingAESKey + "=");
            }
            catch (Exception)
            {
                return -40004;
            }
            if (key.Length != 32)
            {
                return -40004;
            }
            byte[] cipher;
            try
            {
                cipher = Convert.FromBase64String(encrypt);
            }
            catch (Exception)
            {
                return -40010;
            }
            byte[] plain;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = key;
                    // Padding is left on and stripped by hand below, because it may run up to 32
                    // bytes, more than the 16-byte block that built-in PKCS7 removal accepts; a
                    // cipher length that is not a multiple of 16 throws and gives -40007.
                    plain = aes.DecryptCbc(cipher, key.AsSpan(0, 16), PaddingMode.None);
                }
            }
            catch (Exception)
            {
                return -40007;
            }
            // Example: 96 bytes ending in 0x0C give pad 12 and end 84; a pad outside 1..32, or
            // under 20 bytes left before it, is rejected.
            int pad = plain.Length > 0 ? plain[plain.Length - 1] : 0;
            if (pad < 1 || pad > 32 || plain.Length < 20 + pad)
            {
                return -40008;
            }
            int end = plain.Length - pad;
            // Bytes 16..19 hold a big-endian length: 00 00 00 30 gives 48, so the message is bytes
            // 20..67 and bytes 68..83 must equal the CorpID. A first byte of 0x80 or more makes it
            // negative.
            int length = (plain[16] << 24) | (plain[17] << 16) | (plain[18] << 8) | plain[19];
            if (length < 0 || 20 + length > end)
            {
                return -40008;
            }
            if (Encoding.UTF8.GetString(plain, 20 + length, end - 20 - length) != corpId)
            {
                return -40005;
            }
            msg = Encoding.UTF8.GetString(plain, 20, length);
            return 0;
        }
    }
}
