/*
 * Keeps large page state in text files instead of the page. On save, state is serialized with
 * LosFormatter. Text longer than LimitLength characters goes to FilePath\{guid}.txt, and the guid
 * is sent in hidden field __MSPVSTATE_KEY. On load, a GUID-shaped key reads back that file and
 * remembers its path, so the next save removes it once the new file is written.
 */
using System;
using System.IO;
using System.Web.UI;

namespace Fetch.Common
{
	public class ViewStateToFilePage : Page
	{
		// 页面状态文件大小的限制	
		protected virtual int LimitLength
		{
			get
			{
				return _LimitLength;
			}
		}
		// 存放页面状态的文件的默认路径 
		protected virtual string FilePath
		{
			get
			{
				if (_FilePath=="")
				{
					// Computed once per instance, in a directory resolved relative to the physical
					// application root.
					_FilePath = Path.Combine(Request.PhysicalApplicationPath , "..\\SalaryApplicationFiles\\PageState");
				}
				return _FilePath;
			}
		}

		// 页面状态文件大小的限制	 
		protected int _LimitLength = 30960;
		// 存放页面状态的文件的默认路径
		protected string _FilePath = "";
		private string preViewStateKey="";

		// 如果页面状态的尺寸太大则将页面状态存放在文件中
		protected override void SavePageStateToPersistenceMedium(object pViewState)
		{
			// Null state is not stored anywhere.
			if (pViewState==null) return;
			StringWriter writer = new StringWriter();
			LosFormatter formatter = new LosFormatter();
			
			// 当 ControlState 机制发生作用时生成的页面状态实际上是一个 Triplet,因此不需要
			// 判断是否需要将页面状态文件存储起来，可以直接调用 SaveViewState
			if (pViewState is Triplet)
				if (((Triplet)pViewState).Third==null ||  // 表明没有 ControlState
					((Triplet)pViewState).Second==null ||  // 表明没有 ViewState
					((Triplet)pViewState).First==null) // 表明页面中没有需要存储的状态
				{
					base.SavePageStateToPersistenceMedium(pViewState);
					return;
				}

			// 将当前的页面状态保存到 Writer 中
			formatter.Serialize(writer, pViewState);
			// 取出字符串形式的页面状态
			string viewStateString = writer.ToString();

			// 如果页面状态的尺寸不足以使他需要存储在文件中则不进行文件存储操作，否则调用文件存储方法
			if (viewStateString.Length>LimitLength)
			{
				// 生成一个新页面状态的 guid，用来作为页面状态唯一的业务ID号
				string guid = Guid.NewGuid().ToString();
				
				// 如果存储页面状态的目录不存在则将其简单的创建好
				string filePath = FilePath;
				if (!Directory.Exists(filePath))
					Directory.CreateDirectory(filePath);

				// 文件地址在这里构成
				filePath = filePath + "\\" + guid + ".txt";

				using (TextWriter tw = File.CreateText(filePath))
				{
					try
					{
						tw.Write(viewStateString);
						// Only a file loaded earlier in this request is deleted, and only after
						// the new file is written.
						if (preViewStateKey != "")File.Delete(preViewStateKey);
					}
					finally
					{
						if(tw !=null) tw.Dispose(); //irrespective of Err or not, tw will be disposed
					}
				}
				// 注册通用字段来存储guid
				// 这个字段是我们两段程序零藕合，将存储的页面状态文件绑定到页面上。
				RegisterHiddenField("__MSPVSTATE_KEY",guid);
			}
			else
			{// 存储并用基类方法从隐藏字段取出当前页面状态
				base.SavePageStateToPersistenceMedium(pViewState);
			}

		}

		// 装载通过文件方式存储的页面状态,需要重写的第二个方法
		protected override object LoadPageStateFromPersistenceMedium()
		{
			// An absent or malformed key falls back to the base class reading state from the page.
			string guid = Request.Form.Get("__MSPVSTATE_KEY");
			
			// 因为程序零耦合所以这里约定页面状态的文件名取决于 guid
			if (guid!=null && IsGuidKey(guid)) 
			{
				// 获得存储页面状态的文件绝对目录
				string filePath = FilePath + "\\" + guid + ".txt";
				// 取出字符串形式存储的页面状态
				using (TextReader tr = File.OpenText(filePath))
				{
					string viewStateString = tr.ReadToEnd();  
					tr.Close();
					// Remembered so the save later in this request can delete this file.
					preViewStateKey = filePath;

					// 通过基类的方法将字符串形式的页面状态重载
					LosFormatter formatter = new LosFormatter();
					return formatter.Deserialize(viewStateString);
				}
			}
			
			// 若页状态存储的隐藏字段没有 Guid 存在 则说明状态根本没有作为文件存储，就从 ViewState 中返回
			else
			{
				return base.LoadPageStateFromPersistenceMedium();
			}
		}

		/// <summary>
		/// Accepts exactly 36 characters of hex digits and hyphens, the length of Guid.ToString(),
		/// so the file name built from it holds no path separators or dots.
		/// </summary>
		private static bool IsGuidKey(string key)
		{
			if (key.Length != 36) return false;
			foreach (char ch in key)
				if (!Uri.IsHexDigit(ch) && ch != '-') return false;
			return true;
		}
	}
}
