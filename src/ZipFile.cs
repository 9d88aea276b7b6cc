/*
 * Zips a list of files and in-memory texts into one archive, or extracts an archive into a folder.
 * AddFile and AddFolder record paths and precompute chunk counts. Zip, or Run as a background
 * task, then writes each file in 4 KB chunks, reporting messages and percentage to
 * BackgroundTaskContainer under BackgroundTaskID, and appends the texts last. Unzipdir serves both
 * ways: as the base stripped from file paths to form entry names, and as the extraction target.
 */
using System;
using System.IO;
using System.Collections;

using ICSharpCode.SharpZipLib.Zip;

namespace Fetch.Common
{
	/// <summary>
	/// Summary description for ZipFile.
	/// </summary>
	public class ZipFile:IBackgroundTask
	{
		ZipOutputStream s;
		string zipname=string.Empty;
		string password=string.Empty;
		int level=9;
		string unzipdir=string.Empty;
		public string Zipname
		{
			set
			{
				zipname=value;
			}
		}
		public string Unzipdir
		{
			set
			{
				// Dropping a trailing backslash makes "C:\data\" and "C:\data" equivalent; addFile
				// strips the separator itself.
				if(value.EndsWith(@"\"))
					value=value.Substring(0,value.Length-1);
                unzipdir = value;
			}
		}
		public string Password
		{
			set
			{
				password=value;
			}
		}
		public int Level
		{
			set
			{
				level=value;
			}
		}
		ArrayList Files =new ArrayList();
		Hashtable Texts =new Hashtable();//压缩时加入的文本，名称对应内容
		long pai=4096;//每次压缩固定大小4kByte
		/// <summary>
		/// TotalLength and ZippedLength count 4 KB chunks, not bytes, and drive the percentage.
		/// </summary>
		long TotalLength=0;//总压缩次数
		long ZippedLength=0;//已压缩次数
		private void CreateZip()
		{
			s= new ZipOutputStream(File.Create(zipname));
			s.SetLevel(level);// 0 - store only to 9 - means best compression
			s.Password=password;
		}
		private void FinishZip()
		{
			s.Finish();
			s.Close();
		}
		private void addFile(string _filename)
		{
			string _shotname=string.Empty;
			// Files under unzipdir keep their relative path, e.g. base "C:\data" and
			// "C:\data\sub\a.txt" give entry "sub\a.txt"; other files keep only their name.
			if(unzipdir!=string.Empty&&_filename.StartsWith(unzipdir))
			{
                _shotname = _filename.Substring(unzipdir.Length);
				 if(_shotname.StartsWith(@"\"))
					_shotname=_shotname.Substring(1);
			}
			else
				_shotname=Path.GetFileName(_filename);

			try
			{
				byte[] buffer = new byte[pai];
				FileStream fs = File.OpenRead(_filename);
				ZipEntry entry = new ZipEntry(_shotname);
				entry.Size = fs.Length;
				entry.DateTime = System.DateTime.Now;
				s.PutNextEntry(entry);
				// count equals the number of loop passes, including the final read returning 0: a
				// 10000-byte file gives (10000+4095)/4096+1 = 4 passes (4096, 4096, 1808, 0). It
				// matches AddFile's formula, so the percentage reaches 100.
				long count=(fs.Length+pai-1)/pai+1;
				int i=0;
				try
				{
					int sourceBytes;
					do 
					{
						sourceBytes = fs.Read(buffer, 0, buffer.Length);
						s.Write(buffer, 0, sourceBytes);
						ZippedLength++;
						i++;
						// ZippedLength is shared across files, so this message appears only at the
						// first chunk of the whole archive.
						if(ZippedLength==1)
							BackgroundTaskContainer.SetMessage(BackgroundTaskID,"正在压缩:"+_shotname);
						if(i==count)
							BackgroundTaskContainer.SetMessage(BackgroundTaskID,"压缩完成"+_shotname);
						BackgroundTaskContainer.SetPercent(this.BackgroundTaskID,(int)((ZippedLength*100)/TotalLength));
					} while (sourceBytes > 0);
				}
				finally
				{
					fs.Close();
				}

			}
			catch(Exception ex)
			{
				// A file that cannot be read is reported and skipped; zipping continues with the
				// next file.
				BackgroundTaskContainer.SetMessage(BackgroundTaskID,"打开"+_shotname+"失败，可能正在被其他程序占用。"+ex.Message);
			}
		}
		private void addFile(string _filename,long _filesize,byte[] _buffer)
		{
			ZipEntry entry = new ZipEntry(_filename);
			entry.DateTime = System.DateTime.Now;
			entry.Size = _filesize;
			s.PutNextEntry(entry);
			s.Write(_buffer, 0, _buffer.Length);
		}
		private void addText(ZipOutputStream _s,string _filename,string _text)
		{
			byte[] buffer =System.Text.Encoding.Default.GetBytes(_text);
			this.addFile(_filename,buffer.Length,buffer);
		}
		/// <summary>
		/// 添加文件
		/// </summary>
		public void AddFile(string _filename)
		{
			string _shotname=Path.GetFileName(_filename);

			try
			{
				FileStream fs = File.OpenRead(_filename);
				// Files that fail to open are neither counted nor added to the list.
				long count=(fs.Length+pai-1)/pai+1;
				TotalLength+=count;
				fs.Close();
				Files.Add(_filename);
			}
			catch(Exception ex)
			{
				BackgroundTaskContainer.SetMessage(BackgroundTaskID,"打开"+_shotname+"失败，可能正在被其他程序占用。"+ex.Message);
			
			}
		}
		public void AddFolder(string path)
		{
			string [] files=Directory.GetFiles(path);
			string []subpaths=Directory.GetDirectories(path);
			foreach(string file in files)
				AddFile(file);
			foreach(string subpath in subpaths)
				AddFolder(subpath);
				
		}
		/// <summary>
		/// 添加文本
		/// </summary>
		public void AddText(string _filename,string _text)
		{
			// Adding the same name again replaces the earlier text.
			Texts[_filename]=_text;
		}
		public void Unzip()
		{
			string _unzipdir=unzipdir;
			// An empty unzipdir extracts into the current directory.
			string _unzipdirFull=Path.GetFullPath(_unzipdir.Length==0 ? "." : _unzipdir);
			using(FileStream fs = File.OpenRead(zipname))
			{
				ZipInputStream zipIn=new ZipInputStream(fs);
				zipIn.Password=password;
				ZipEntry theEntry;
				while( (theEntry=zipIn.GetNextEntry())!=null)
				{
					
					string directoryName = Path.Combine(_unzipdir , Path.GetDirectoryName(theEntry.Name));
					string fileName = Path.Combine(directoryName , Path.GetFileName(theEntry.Name));
					// Entries whose resolved path falls outside the target, such as "..\x.txt",
					// are skipped rather than written.
					if(!IsInsideFolder(_unzipdirFull,directoryName)||!IsInsideFolder(_unzipdirFull,fileName))
						continue;
					Directory.CreateDirectory(directoryName);

					// Entries with no file name, i.e. directory entries, only create their folder.
					if (Path.GetFileName(theEntry.Name) != string.Empty)
					{
						try
						{
							using(FileStream streamWriter = File.Create(fileName))
							{
								int size = 2048;
								byte[] data = new byte[2048];
								while (true)
								{
									size = zipIn.Read(data, 0, data.Length);
									if (size > 0)
										streamWriter.Write(data, 0, size);
									else
									{
										break;
									}
								}
								streamWriter.Close();
							}

						}
						catch(Exception ex)
						{
							throw new Exception("解压"+theEntry.Name+"失败。"+ex.Message);
						}
					}

				}
				zipIn.Close();
				fs.Close();
			}

			
		}
		private static bool IsInsideFolder(string baseFull,string path)
		{
			string sep=Path.DirectorySeparatorChar.ToString();
			string full=Path.GetFullPath(path);
			// The prefix carries a trailing separator, so "C:\outer" does not count as inside
			// "C:\out"; case is ignored and the base folder itself counts as inside.
			string prefix=baseFull.EndsWith(sep) ? baseFull : baseFull+sep;
			return string.Equals(full.TrimEnd(Path.DirectorySeparatorChar),prefix.TrimEnd(Path.DirectorySeparatorChar),StringComparison.OrdinalIgnoreCase)
				|| full.StartsWith(prefix,StringComparison.OrdinalIgnoreCase);
		}
		public void Zip()
		{
			// The stream must exist before entries are added and be finished afterwards, or the
			// archive is incomplete.
			CreateZip();
			for(int i=0;i<Files.Count;i++)
			{
				string filename=(string)Files[i];
				this.addFile(filename);
			}
			foreach(DictionaryEntry text in Texts)
				this.addText(this.s,(string)text.Key,(string)text.Value);
			FinishZip();
		}
		#region IBackgroundTask 成员

		public  void  Run()
		{
			this.Zip();
			// Completion is signalled only after Zip returns; an exception from Zip skips this
			// call.
			BackgroundTaskContainer.TaskFinished(BackgroundTaskID);
		}
		private Guid _BackgroundTaskID=Guid.Empty;
		public Guid BackgroundTaskID
		{
			get
			{
				return _BackgroundTaskID; 
			}
			set
			{
				_BackgroundTaskID=value; 
			}
		}

		#endregion
	}
}
