using System;
using System.Xml;
using System.Xml.Serialization;

namespace WxHelper.Common
{
    public class XmlHelper
    {
        /// <summary>
        /// Writes datatype into the second child (the data type) of each user element whose first
        /// child (the member's id) equals userid; every match changes.
        /// </summary>
        public static bool updataXml(string userid, string datatype)
        {
            XmlDocument xmldoc = new XmlDocument();
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Xml", "SetXml.xml");
            xmldoc.Load(path);
            foreach (XmlNode xn in xmldoc.SelectNodes("//user"))
            {
                if (xn.FirstChild.InnerText == userid)
                {
                    xn.FirstChild.NextSibling.InnerText = datatype;
                }
            }
            // The file is saved and true returned even when nothing matched.
            xmldoc.Save(path);
            return true;
        }

    }
}
