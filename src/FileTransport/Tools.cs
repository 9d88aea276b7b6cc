/*
 * Static string and file helpers with no shared state. getCode and getArgs pull the text between
 * <KEY> and </KEY> tags out of a reply message and return null when the tag is absent. The others
 * split and test strings, hash a file with MD5, take file names apart, pick a free file name in a
 * folder, and check the shape of dates and IPv4 addresses.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.IO;

using System.Text;
using System.Collections;

namespace Fetch.Common.FileTransport
{
    /// <summary>
    /// Tools 的摘要说明。
    /// </summary>
    public class Tools
    {
        public Tools()
        {
        }
        public static string getCode(string msg)
        {
            string[] args = getArgs(msg, "CODE");
            if (args == null)
            {
                return null;
            }
            else
            {
                return args[0];
            }
        }
        /// <summary>
        /// Splits on every opening tag, allowing spaces inside the brackets, then cuts each
        /// following piece at its first closing tag; text before the first opening tag is dropped.
        /// For key ARG and message
        /// &lt;CODE&gt;OK&lt;/CODE&gt;&lt;ARG&gt;1&lt;/ARG&gt;&lt;ARG&gt;2&lt;/ARG&gt; the result
        /// is 1 and 2. The key goes into the pattern as regular-expression text.
        /// </summary>
        public static string[] getArgs(string msg, string key)
        {
            // 构建正规表达式，用于将<a></a>中的所有字符分开
            string[] strSplits = Regex.Split(msg, "[<]{1}\\s*" + key + "\\s*[>]{1}");
            if (strSplits.Length >= 2)
            {
                string[] args = new string[strSplits.Length - 1];
                for (int i = 1; i < strSplits.Length; i++)
                {
                    strSplits[i] = Regex.Split(strSplits[i], "[<]{1}[/]{1}\\s*" + key + "\\s*[>]{1}")[0];
                    args[i - 1] = strSplits[i];
                }
                return args;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// split is a regular-expression pattern. Whitespace around each separator is absorbed and
        /// empty pieces are dropped, so a , b,,c split on a comma gives a, b and c.
        /// </summary>
        public static string[] getSplitString(string source, string split)
        {
            string[] result = Regex.Split(source, "\\s*" + split + "\\s*");
            ArrayList list = new ArrayList();
            foreach (string s in result)
            {
                if (s != "")
                {
                    list.Add(s);
                }
            }
            return (string[])list.ToArray(Type.GetType("System.String"));
        }
        /// <summary>
        /// Char.IsNumber accepts any Unicode numeric character, not only 0 to 9, and an empty
        /// string returns true because the loop never runs.
        /// </summary>
        public static bool isAInt(string str)
        {
            char[] cs = str.ToCharArray();
            foreach (char c in cs)
            {
                if (!Char.IsNumber(c))
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>   
        /// 读取文件的二进制码，并计算出MD5值   
        /// </summary>   
        /// <param name="filepath">文件路径</param>   
        /// <returns>返回 MD5值的十六进制字符串</returns>   
        public static string createFileMD5Code(string filepath)
        {
            // The file is hashed as a stream through an 8 KB buffer and closed before the hash is
            // read; each of the 16 hash bytes becomes two upper-case hex digits, giving 32
            // characters.
            MD5CryptoServiceProvider get_md5 = new MD5CryptoServiceProvider();

            FileStream get_file = new FileStream(filepath, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read, 8192);
            try
            {
                get_md5.ComputeHash(get_file);
            }
            finally
            {
                get_file.Close();
            }

            byte[] tmp = get_md5.Hash;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in tmp)
            {
                sb.Append(string.Format("{0:X2}", b));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Takes the text after the last dot and keeps the dot: a.tar.gz gives .gz, name gives an
        /// empty string and name. gives a lone dot.
        /// </summary>
        public static string getFileExtension(string fileName)
        {
            string[] strs = fileName.Split(new char[] { '.' });
            if (strs != null && strs.Length > 1)
            {
                return "." + strs[strs.Length - 1];
            }
            else
            {
                return "";
            }
        }
        public static string getFileEscapeExtension(string fileName)
        {
            int index = fileName.LastIndexOf(".");
            if (index != -1)
            {
                return fileName.Substring(0, index);
            }
            return fileName;
        }
        /// <summary>
        /// Returns the text after the last occurrence of split, or the whole input when split is
        /// absent or is the final character. The cut skips a single character, so split is expected
        /// to be one character long.
        /// </summary>
        public static string getFileName(string filePath, string split)
        {
            int index = filePath.LastIndexOf(split);
            if (index != -1 && index != filePath.Length - 1)
            {
                return filePath.Substring(index + 1, filePath.Length - index - 1);
            }
            return filePath;
        }

        /// <summary>
        /// Returns fileName when no file in dirPath has that exact name; otherwise it tries
        /// base(i)ext, then base(i+1)ext and so on, rescanning the folder each time. With a.txt and
        /// a(1).txt present and i equal to 1, a(1).txt is tried and found, so a(2).txt is returned.
        /// A missing folder gives null.
        /// </summary>
        public static string getFileName(string dirPath, string fileName, int i)
        {
            return getFileName(dirPath, fileName, fileName, i);
        }

        private static string getFileName(string dirPath, string fileName, string fn, int i)
        {
            if (!Directory.Exists(dirPath))
            {
                return null;
            }
            string[] filePaths = Directory.GetFiles(dirPath);
            foreach (string filePath in filePaths)
            {
                if (Path.GetFileName(filePath) == fn)
                {
                    fn = getFileEscapeExtension(fileName) + "(" + i + ")" + getFileExtension(fileName);
                    return getFileName(dirPath, fileName, fn, i + 1);
                }
            }
            return fn;
        }

        /// <summary>
        /// Renames within the file's own folder by copying and then deleting. File.Copy does not
        /// overwrite, so an existing fileName makes it throw and the source stays in place.
        /// </summary>
        public static void reName(string filePath, string fileName)
        {
            string dirPath = new FileInfo(filePath).DirectoryName;
            File.Copy(filePath, dirPath + "\\" + fileName);
            File.Delete(filePath);
        }

        /// <summary>
        /// Expects dash-separated year, month and day and pads a one-digit month or day, so parts
        /// Y, 3 and 7 give the digits of Y followed by 0307. Fewer than three parts or non-digit
        /// text throw.
        /// </summary>
        public static int parseDateToInt(string rq)
        {
            string[] strs = rq.Split(new char[] { '-' });
            string year = strs[0]; string month = strs[1]; string day = strs[2];
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            if (day.Length == 1)
            {
                day = "0" + day;
            }
            return int.Parse(year + month + day);
        }
        /// <summary>
        /// Only the first separator found is used, checked in the order dash, slash, hash. Without
        /// one, an all-digit string must have eight characters, with the month at positions 4 and 5
        /// and the day at 6 and 7. The month must be 1 to 12 and the day 1 to 31, with no per-month
        /// limit, and any parse error returns false.
        /// </summary>
        public static bool isDate(string str)
        {
            try
            {
                //三种分割符号
                string[] str_split = new string[] { };
                if (str.IndexOf("-") != -1)
                {
                    str_split = str.Split(new char[] { '-' });
                }
                else if (str.IndexOf("/") != -1)
                {
                    str_split = str.Split(new char[] { '/' });
                }
                else if (str.IndexOf("#") != -1)
                {
                    str_split = str.Split(new char[] { '#' });
                }
                else if (isAInt(str))
                {
                    if (str.Length == 8)
                    {
                        int m = int.Parse(str.Substring(4, 2)); int d = int.Parse(str.Substring(6, 2));
                        if (m < 1 || m > 12)
                        {
                            return false;
                        }
                        if (d < 1 || d > 31)
                        {
                            return false;
                        }
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (str_split.Length == 3)
                {
                    int y = int.Parse(str_split[0]); int m = int.Parse(str_split[1]); int d = int.Parse(str_split[2]);
                    if (m < 1 || m > 12)
                    {
                        return false;
                    }
                    if (d < 1 || d > 31)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        //判断是否为IP地址
        public static bool IsIPAddress(string str1)
        {

            // Checks only the shape: four dot-separated groups of one to three digits within 7 to
            // 15 characters; group values are not compared with 255.
            if (str1 == null || str1 == string.Empty || str1.Length < 7 || str1.Length > 15) return false;

            string regformat = @"^\d{1,3}[\.]\d{1,3}[\.]\d{1,3}[\.]\d{1,3}$";

            Regex regex = new Regex(regformat, RegexOptions.IgnoreCase);

            return regex.IsMatch(str1);
        }

    }
}
