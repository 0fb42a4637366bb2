using System;
using System.Xml;
using System.Xml.Serialization;

namespace WxHelper.Common
{
    public class XmlHelper
    {
        /// <summary>
        /// Rewrites the first child text of each user element whose first child equals userid, so
        /// that same field holds the id before and datatype after; every match changes.
        /// </summary>
        public static bool updataXml(string userid, string datatype)
        {
            XmlDocument xmldoc = new XmlDocument();
            string path = AppDomain.CurrentDomain.BaseDirectory + "\\Xml\\SetXml.xml";
            xmldoc.Load(path);
            foreach (XmlNode xn in xmldoc.SelectNodes("//user"))
            {
                XmlElement xe = (XmlElement)xn;
                if (xe.FirstChild.InnerText == userid)
                {
                    xe.FirstChild.InnerText = datatype;
                }
            }
            // The file is saved and true returned even when nothing matched.
            xmldoc.Save(path);
            return true;
        }

    }
}
