/*
 * String helpers: a display width that counts each non-ASCII character as hzRate, and a GUID check
 * that accepts null.
 */
using System;

namespace Fetch.Common
{
	/// <summary>
	/// 通用的字符串工具
	/// </summary>
	public class PowerTools
	{
		/// <summary>
		/// 文本以ASCII字符计的显示宽度，每个非ASCII(汉字)字符计hzRate个，向上取整
		/// </summary>
		public static int RealLen(string text, float hzRate)
		{
			double len = 0;
			foreach (char ch in text)
				len += ch < 128 ? 1 : hzRate;
			// "A工" with hzRate 1.5 sums 2.5 and returns 3.
			return (int)Math.Ceiling(len);
		}

		/// <summary>
		/// 判断文本是否为GUID
		/// </summary>
		public static bool IsGuidString(string text)
		{
			Guid guid;
			return text != null && Guid.TryParse(text, out guid);
		}
	}
}
