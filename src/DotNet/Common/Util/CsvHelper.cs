/*
 * Turns a list of objects into CSV text and writes it to a file, returning true on success and
 * false on any failure. The column names are collected once from T's properties by reflection,
 * leaving out any named "ID" in any letter case. Each object then gives one row, walking those
 * names in the same order. All text is built in memory first. The file is written only once the
 * whole text exists, under a directory read by parameter name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace DotNet.Common.Util
{
    public static class CsvHelper
    {
        /// <summary>
        /// 将IList集合中的对象，写入到CSV文件中.
        /// </summary>
        /// <typeparam name="T">动态类</typeparam>
        /// <param name="fileName">文件路径</param>
        /// <param name="listModel">传入动态类的集合</param>
        /// <returns></returns>
        public static bool SaveAsCSV<T>(string fileName, IList<T> listModel) where T : class, new()
        {
            bool boolResult = false;
            try
            {
                StringBuilder sbHeader = new StringBuilder();
                // Non-public and static properties become columns too. Their values are read below
                // through GetProperty(name), which finds public members only, so a non-public
                // column always gets an empty field.
                BindingFlags bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
                PropertyInfo[] allProper = typeof(T).GetProperties(bf);
                string csvHeaderT = string.Empty;
                List<string> lisName = new List<string>();
                foreach (PropertyInfo p in allProper)
                {
                    //主键Id不导出
                    if (string.Compare(p.Name.ToUpper(), "ID") != 0)
                    {
                        // lisName keeps each name once and sets the field order of every data row.
                        // The header string is built on its own and is not deduplicated.
                        if (!lisName.Contains(p.Name))
                        {
                            lisName.Add(p.Name);
                        }
                        csvHeaderT += (p.Name + ",");
                    }
                }
                //csv文件的表头
                sbHeader.AppendLine(csvHeaderT.Trim(','));
                // A null listModel throws here, and the catch turns that into a false result.
                foreach (T item in listModel)
                {
                    string strline = string.Empty;
                    foreach (string name in lisName)
                    {
                        // Matching is case-insensitive, and the break statements below stop at the
                        // first match, so each name adds exactly one field.
                        foreach (PropertyInfo p in allProper)
                        {
                            if (string.Compare(p.Name.ToUpper(), name.ToUpper()) == 0)
                            {
                                PropertyInfo proper = item.GetType().GetProperty(p.Name);
                                if (proper != null)
                                {
                                    object objVal = proper.GetValue(item, null);
                                    // A null value becomes an empty field. Any other value is
                                    // first turned to text in the current culture.
                                    string strVal = (objVal == null ? string.Empty : objVal).ToString().Trim();
                                    // Values containing a comma, a quote or a line break are quoted,
                                    // and inner quotes doubled.
                                    if (strVal.IndexOfAny(new[] { ',', '"', '\r', '\n' }) != -1)
                                    {
                                        strVal = '\"' + strVal.Replace("\"", "\"\"") + '\"';
                                    }

                                    // For decimal, double and float values, that culture text,
                                    // which may have been quoted, is rebuilt from objVal. For
                                    // example, in a culture that uses a comma as the decimal
                                    // point, 12.34 first becomes "12,34" in quotes and then is
                                    // replaced by 12.34.
                                    if (!string.IsNullOrEmpty(strVal))
                                    {
                                        Type type = proper.PropertyType;
                                        // Numeric types are written in full from the value, with '.'
                                        // as the decimal point in any culture: 12.34 gives 12.34, 0 gives 0.
                                        if (type.Equals(typeof(decimal?)))
                                        {
                                            strVal = ((decimal)objVal).ToString(CultureInfo.InvariantCulture);
                                        }
                                        else if (type.Equals(typeof(decimal)))
                                        {
                                            strVal = ((decimal)objVal).ToString(CultureInfo.InvariantCulture);
                                        }
                                        else if (type.Equals(typeof(double?)))
                                        {
                                            strVal = ((double)objVal).ToString(CultureInfo.InvariantCulture);
                                        }
                                        else if (type.Equals(typeof(double)))
                                        {
                                            strVal = ((double)objVal).ToString(CultureInfo.InvariantCulture);
                                        }
                                        else if (type.Equals(typeof(float?)))
                                        {
                                            strVal = ((float)objVal).ToString(CultureInfo.InvariantCulture);
                                        }
                                        else if (type.Equals(typeof(float)))
                                        {
                                            strVal = ((float)objVal).ToString(CultureInfo.InvariantCulture);
                                        }
                                    }
                                    strline += (strVal + ',');
                                    break;
                                }
                                else
                                {
                                    strline += (",");
                                    break;
                                }
                            }
                        }
                    }
                    // Drops the trailing comma. If there are no columns, strline is empty and
                    // Substring throws, so the method returns false.
                    strline = strline.Substring(0, strline.Length - 1);
                    sbHeader.AppendLine(strline);
                }
                string strAllTxt = sbHeader.ToString();
                // The path is the parameter value followed directly by "TempFile/" and fileName,
                // with no separator added between them. So the stored value must end in one.
                string strTempFilePath = MyHRBLL.Pub.WebParams.GetParamValueByName("ResourcePathWX") + "TempFile/" + fileName;
                // The old file is deleted because FileMode.CreateNew throws if the file already
                // exists.
                if (System.IO.File.Exists(strTempFilePath))
                {
                    System.IO.File.Delete(strTempFilePath);
                }
                using (System.IO.FileStream fs = new FileStream(strTempFilePath, System.IO.FileMode.CreateNew, System.IO.FileAccess.Write))
                {
                    // The text is written in Encoding.Default. Close flushes the writer and also
                    // closes fs.
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(fs, Encoding.Default);
                    sw.Flush();
                    sw.Write(strAllTxt);
                    sw.Flush();
                    sw.Close();
                }
                boolResult = true;
            }
            catch
            {
                // The exception is discarded, so the caller learns only that saving failed, not
                // why.
                boolResult = false;
            }
            return boolResult;
        }
    }
}
