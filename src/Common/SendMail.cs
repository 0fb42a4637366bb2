/*
 * Sends HTML mail through the configured SMTP host. The four-argument Send builds a message from
 * its arguments and reports success or failure as a bool. The parameterless Send sends a fixed
 * message with a CC address and lets failures surface as exceptions. Each call creates and
 * disposes its own MailMessage and SmtpClient.
 */
using System;
using System.Text;
using System.Net;

using System.Net.Mail;


namespace WxHelper.Common
{
  public class SendMail
    {
      /// <summary>
      /// 发送邮件
      /// </summary>
      /// <returns></returns>
      public bool Send(MailAddress MessageFrom, string MessageTo, string MessageSubject, string MessageBody)
      {
          using MailMessage message = new MailMessage();

          message.From = MessageFrom;
          message.BodyEncoding = System.Text.Encoding.UTF8;
          message.To.Add(MessageTo);
          message.Subject = MessageSubject;
          message.Body = MessageBody;
          message.IsBodyHtml = true;
          message.Priority = MailPriority.High;
          message.SubjectEncoding = System.Text.Encoding.Default;
          // This replaces the UTF-8 set earlier, so the body goes out in Encoding.Default, the
          // same encoding as the subject.
          message.BodyEncoding = System.Text.Encoding.Default;
          message.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
          NetworkCredential myCredential = new NetworkCredential();
          myCredential.UserName = "sender@mail.example";//当前发件人
          myCredential.Password = "YOUR_MAIL_PASSWORD";//当前发件人邮箱的密码
          using SmtpClient client = new SmtpClient();
          // The Credentials assignment two lines below replaces the default credentials this
          // selects, so that later line decides what is sent.
          client.UseDefaultCredentials = true;
          client.DeliveryMethod = SmtpDeliveryMethod.Network;
          client.Credentials = myCredential;
          // Port and EnableSsl are not set, so the SmtpClient defaults apply (port 25, no SSL)
          // unless configuration supplies them.
          client.Host = "smtp.qq.com";//SMTP服务器
          try
          {
              client.Send(message);
          }
          catch (Exception)
          {
              // Every send failure, such as a rejected recipient or a connection error, is
              // reported only as false, and the exception detail is dropped.
              return false;
          }
          return true;
      }

      /// <summary>
      /// 系统变更后，全新发送全部
      /// </summary>
      public void Send()
      {
          try
          {
              using MailMessage msg = new MailMessage();//创建消息对象
              MailAddress m = new MailAddress("sender@mail.example");//发送者
              MailAddress c = new MailAddress("cc@mail.example");//抄送   
              msg.From = m;//邮件发送者  
              msg.To.Add("recipient@mail.example");//收件人1
              msg.Subject = "Hello Dear:";//邮件主题
              msg.IsBodyHtml = true;//邮件内容支持Html代码           
              msg.Body = "你好Mr示例！";//邮件内容
              msg.BodyEncoding = System.Text.Encoding.UTF8;//邮件体编码设置
              msg.DeliveryNotificationOptions = DeliveryNotificationOptions.OnSuccess;
              msg.CC.Add(c);//把抄送地址添加到消息对象中
               using SmtpClient client = new SmtpClient();
              NetworkCredential myCredential = new NetworkCredential();
              myCredential.UserName = "user@mail.example";//当前发件人
              myCredential.Password = "YOUR_MAIL_PASSWORD";//当前发件人邮箱的密码
             
              client.UseDefaultCredentials = true;
              client.DeliveryMethod = SmtpDeliveryMethod.Network;
              client.Credentials = myCredential;
              client.Host = "smtp.qq.com"; //邮件传输
              client.Send(msg);
          }
          catch (Exception e)
          {
              // The failure is rethrown as a plain Exception carrying only the message, so the
              // original exception type and stack trace do not reach the caller.
              throw new Exception(e.Message);
          }
      }
     
    }
}
