/*
 * Encrypts and decrypts strings and files with DES through DESCryptoServiceProvider, whose
 * defaults of CBC mode and PKCS7 padding apply to every call. Each method builds its key from the
 * first eight characters of the key string and uses the same IV array. Data encrypted here is
 * therefore recoverable only by the matching method given the same key text. The string pair
 * exchanges ciphertext as Base64 text; the file pair streams between paths in 1024-byte chunks and
 * reports failure as false instead of throwing.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Fetch.Common.FileTransport
{
    /// <summary>
    /// 通过DES方法现实加密、解密
    /// </summary>
    public class DESSecret:Secret
    {
        public DESSecret()
        { }

        #region 加密
        /// <summary>
        /// 用Des方法加密字符串
        /// </summary>
        /// <param name="strText">要加密字符串</param>
        /// <param name="strEncrKey">密钥</param>
        /// <returns></returns>
        public String DesEncrypt(string strText, string strEncrKey)
        {
            byte[] byKey = null;
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

            // The key string needs at least eight characters or Substring throws, and those eight
            // must be single-byte in UTF-8, because DES rejects a key that is not exactly 8 bytes.
            byKey = System.Text.Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // FlushFinalBlock writes the last padded block; PKCS7 always pads, so 5 bytes of text
            // encrypt to 8 bytes (12 Base64 characters) and 8 bytes encrypt to 16 (24 characters).
            cs.FlushFinalBlock();
            return Convert.ToBase64String(ms.ToArray());
        }
        #endregion
        #region 解密
        /// <summary>
        /// 用DES的方法解密字符串
        /// </summary>
        /// <param name="strText">要解密字符串</param>
        /// <param name="sDecrKey">密钥</param>
        /// <returns>解密后字符串</returns>
        public String DesDecrypt(string strText, string sDecrKey)
        {
            byte[] byKey = null;
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            byte[] inputByteArray = new Byte[strText.Length];

            byKey = System.Text.Encoding.UTF8.GetBytes(sDecrKey.Substring(0, 8));
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            // The input must be Base64 text, as DesEncrypt produces; anything else makes
            // FromBase64String throw FormatException, which this method does not catch.
            inputByteArray = Convert.FromBase64String(strText);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
            cs.Write(inputByteArray, 0, inputByteArray.Length);
            // The padding is checked and stripped here, so the bytes decoded below have the
            // original plaintext length.
            cs.FlushFinalBlock();
            Encoding encoding = new UTF8Encoding();

            return encoding.GetString(ms.ToArray());
        }
        #endregion 

        #region 加密
        /// <summary>
        /// 用Des方法加密文件
        /// </summary>
        /// <param name="m_InFilePath">要加密的文件路径</param>
        /// <param name="m_OutFilePath">加密后输入的文件路径</param>
        /// <param name="strEncrKey">密钥</param>
        /// <returns>是否加密成功</returns>
        public Boolean DesEncrypt(string m_InFilePath, string m_OutFilePath, string strEncrKey)
        {
            byte[] byKey = null;
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            FileStream fin = null;
            FileStream fout = null;
            CryptoStream cs = null;
            try
            {
                byKey = System.Text.Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));
                fin = new FileStream(m_InFilePath, FileMode.Open, FileAccess.Read);
                fout = new FileStream(m_OutFilePath, FileMode.Create, FileAccess.Write);
                fout.SetLength(0);

                byte[] bin = new byte[1024];
                long rdlen = 0;
                // The loop runs until the bytes read reach the length measured at open time; a
                // 1000-byte input ends after one read and encrypts to 1008 bytes, and a 1024-byte
                // input to 1032.
                long totlen = fin.Length;
                int len;

                DES des = new DESCryptoServiceProvider();
                cs = new CryptoStream(fout, des.CreateEncryptor(byKey, IV), CryptoStreamMode.Write);
                while (rdlen < totlen)
                {
                    len = fin.Read(bin, 0, bin.Length);
                    cs.Write(bin, 0, len);
                    rdlen = rdlen + len;
                }
                try
                {
                    // Closing the CryptoStream writes the final padded block and also closes fout,
                    // so it must come first; the later fout.Close is a no-op on an already closed
                    // stream.
                    cs.Close();
                    fout.Close();
                    fin.Close();
                    return true;
                }
                catch
                {
                    fout.Close();
                    fin.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                if (cs!=null)
                    cs.Close();
                if (fout != null)
                    fout.Close();
                if (fin != null)
                    fin.Close();
                return false;
            }
        }
        #endregion
        #region 解密
        /// <summary>
        /// 用Des解密文件
        /// </summary>
        /// <param name="m_InFilePath">文件路径</param>
        /// <param name="m_OutFilePath">解密后存放的文件路径</param>
        /// <param name="sDecrKey">解密的密钥</param>
        /// <returns>是否解密成功</returns>
        public Boolean DesDecrypt(string m_InFilePath, string m_OutFilePath, string sDecrKey)
        {
            byte[] byKey = null;
            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            FileStream fin = null;
            FileStream fout = null;
            CryptoStream cs = null;
            try
            {
                byKey = System.Text.Encoding.UTF8.GetBytes(sDecrKey.Substring(0, 8));
                fin = new FileStream(m_InFilePath, FileMode.Open, FileAccess.Read);
                fout = new FileStream(m_OutFilePath, FileMode.Create, FileAccess.Write);
                fout.SetLength(0);

                byte[] bin = new byte[1024];
                long rdlen = 0;
                long totlen = fin.Length;
                int len;

                DES des = new DESCryptoServiceProvider();
                cs = new CryptoStream(fout, des.CreateDecryptor(byKey, IV), CryptoStreamMode.Write);
                while (rdlen < totlen)
                {
                    len = fin.Read(bin, 0, bin.Length);
                    cs.Write(bin, 0, len);
                    rdlen = rdlen + len;
                }
                try
                {
                    // For decryption this Close is where PKCS7 padding is verified, so a wrong key
                    // or damaged input usually ends in the inner catch and returns false.
                    cs.Close();
                    fout.Close();
                    fin.Close();
                    return true;
                }
                catch
                {
                    fout.Close();
                    fin.Close();
                    return false;
                }
            }
            catch (Exception)
            {
                if (cs != null)
                    cs.Close();
                if (fout != null)
                    fout.Close();
                if (fin != null)
                    fin.Close();
                return false;
            }
        }
        #endregion
    }
}
