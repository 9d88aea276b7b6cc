using System.Collections;
using System.Security.Cryptography;

namespace Fetch.Common.FileTransport
{
	public interface ConfigurationLoader
	{
		void Load();
		ArrayList getConfigs();
		object getConfiguration(string name);
		object getConfigValue(string name);
	}

	/// <summary>
	/// DES string and file encryption contract. The file overloads return a success flag instead of
	/// text.
	/// </summary>
	public interface Secret
	{
		/// <summary>
		/// DES 加密字符串
		/// </summary>
		/// <param name="strText"></param>
		/// <param name="strEncrKey"></param>
		/// <returns></returns>
		string DesEncrypt(string strText, string strEncrKey);
		/// <summary>
		/// DES 解密字符串
		/// </summary>
		/// <param name="strText"></param>
		/// <param name="sDecrKey"></param>
		/// <returns></returns>
		string DesDecrypt(string strText, string sDecrKey);
		/// <summary>
		/// 加密文件
		/// </summary>
		/// <param name="m_InFilePath"></param>
		/// <param name="m_OutFilePath"></param>
		/// <param name="strEncrKey"></param>
		/// <returns></returns>
		bool DesEncrypt(string m_InFilePath, string m_OutFilePath, string strEncrKey);
		/// <summary>
		/// Counterpart of the file DesEncrypt overload. It reads m_InFilePath and writes the result
		/// to m_OutFilePath.
		/// </summary>
		bool DesDecrypt(string m_InFilePath, string m_OutFilePath, string sDecrKey);
	}
}
