/*
 * Wraps SharpZipLib to build and extract zip archives. To build one, a caller sets Zipname and
 * optionally Password, Level and Unzipdir, queues paths with AddFile or AddFolder and named text
 * with AddText, then calls Zip or Run. That creates the archive, writes the queued files in order
 * and then the texts, and finishes the stream even on failure. Queued files are only read at that
 * point. Unzip reads Zipname with the same password and writes entries beneath Unzipdir, which
 * also sets the base for entry names when zipping.
 */
using System;
using System.IO;
using System.Collections;

namespace Fetch.Common.FileTransport
{
    /// <summary>
    /// 压缩和解压缩文件类
    ///压缩文件是对文件夹而言，而不是对单个文件而言，压缩文件包含了文件夹的内容。
    /// </summary>
    public class ZipFile
    {
        public ZipFile()
        {
        }
        public string Zipname
        {
            set
            {
                zipname = value;
            }
        }
        /// <summary>
        /// One trailing backslash is removed, so stripping this prefix from a path in addFile
        /// leaves a leading backslash that addFile then drops. With D:\work, the file
        /// D:\work\sub\x.txt is stored as sub\x.txt.
        /// </summary>
        public string Unzipdir
        {
            set
            {
                if (value.EndsWith(@"\"))
                {
                    value = value.Substring(0, value.Length - 1);
                }
                unzipdir = value;
            }
        }
        public string Password
        {
            set
            {
                password = value;
            }
        }
        /// <summary>
        /// 设置压缩级别，0为不压缩而只打包
        /// </summary>
        public int Level
        {
            set
            {
                level = value;
            }
        }
        private string zipname = string.Empty;
        private string password = string.Empty;
        private int level = 6;
        private string unzipdir = string.Empty;
        private ArrayList Files = new ArrayList();
        private Hashtable Texts = new Hashtable();//压缩时加入的文本，名称对应内容
        private ICSharpCode.SharpZipLib.Zip.ZipOutputStream s;
        /// <summary>
        /// Block size in bytes for reading files while zipping; TotalLength and ZippedLength count
        /// in units of these blocks as files are queued and written.
        /// </summary>
        private long pai = 4096;
        private long TotalLength = 0;
        private long ZippedLength = 0;
        private Guid _BackgroundTaskID = Guid.Empty;

        /// <summary>
        /// 创建压缩文件
        /// </summary>
        private void CreateZip()
        {
            // File.Create replaces any existing archive at zipname, and the level and password are
            // applied to the stream before any entry is written.
            s = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(System.IO.File.Create(zipname));
            s.SetLevel(level);
            s.Password = password;
        }
        /// <summary>
        /// 必须设置生成文件
        /// </summary>
        private void FinishZip()
        {
            // Finish writes the zip central directory after the last entry, and Close then
            // releases the underlying file.
            s.Finish();
            s.Close();
        }
        /// <summary>
        /// 添加单个文件
        /// </summary>
        /// <param name="_filename"></param>
        private void addFile(string _filename)
        {
            // A file under Unzipdir keeps its relative path as the entry name; any other file is
            // stored by its bare name, so same-named files from different folders get the same
            // entry name.
            string path2 = "";
            if (unzipdir != string.Empty && _filename.StartsWith(unzipdir))
            {
                path2 = _filename.Substring(unzipdir.Length);
                if (path2.StartsWith(@"\"))
                {
                    path2 = path2.Substring(1);
                }
            }
            else
            {
                path2 = Path.GetFileName(_filename);
            }
            try
            {
                byte[] Buffer = new byte[pai];

                FileStream fs = new FileStream(_filename,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(path2);
                entry.Size = fs.Length;
                entry.DateTime = DateTime.Now;
                s.PutNextEntry(entry);
                int Count = 0;

                try
                {
                    int sizeRead;
                    //分块压缩。
                    do
                    {
                        // Reads until Read returns 0. The final pass writes zero bytes, and
                        // ZippedLength and Count rise once per pass, including that last one.
                        sizeRead = fs.Read(Buffer, 0, Buffer.Length);
                        s.Write(Buffer, 0, sizeRead);
                        ZippedLength = ZippedLength + 1;
                        Count += 1;
                    } while (sizeRead > 0);
                }
                finally
                {
                    fs.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Any open or write failure is rethrown as a plain Exception carrying the entry
                // name and the original message.
                throw new Exception("打开" + path2 + "失败，可能正在被其他程序占用。" + ex.Message);
            }
        }
        /// <summary>
        /// 添加数据
        /// </summary>
        /// <param name="_filename">路径</param>
        /// <param name="_filesize">大小</param>
        /// <param name="_buffer">数据源</param>
        private void addFile(string _filename, long _filesize, byte[] _buffer)
        {
            ICSharpCode.SharpZipLib.Zip.ZipEntry entry = new ICSharpCode.SharpZipLib.Zip.ZipEntry(_filename);
            entry.DateTime = DateTime.Now;
            entry.Size = _filesize;
            s.PutNextEntry(entry);
            s.Write(_buffer, 0, _buffer.Length);
        }
        /// <summary>
        /// 添加文件,需要执行压缩操作
        /// </summary>
        /// <param name="_filename"></param>
        public void AddFile(string _filename)
        {
            FileStream sd = null;
            string name = Path.GetFileName(_filename);
            try
            {
                sd = new FileStream(_filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                // The file is opened only to check that it can be read and to measure it. Each
                // file adds length/4096+1 blocks, so a 10000-byte file adds 3.
                long len = sd.Length / pai + 1;
                TotalLength = TotalLength + len;
                sd.Close();
                Files.Add(_filename);
            }
            catch (System.Exception e)
            {
                throw new Exception("打开" + name + "失败，可能正在被其他程序占用。" + e.Message);
            }
        }
        /// <summary>
        /// 只加文件，不压缩
        /// </summary>
        /// <param name="path"></param>
        public void AddFolder(string path)
        {
            // Recurses depth-first, queueing a folder's own files before those of its subfolders.
            string[] filen = Directory.GetFiles(path);
            string[] dirn = Directory.GetDirectories(path);
            foreach (string ph1 in filen)
            {
                AddFile(ph1);
            }
            foreach (string ph2 in dirn)
            {
                AddFolder(ph2);
            }
        }
        /// <summary>
        /// 添加文本内容到压缩包
        /// </summary>
        /// <param name="_s"></param>
        /// <param name="_filename"></param>
        /// <param name="_text"></param>
        private void addText(ICSharpCode.SharpZipLib.Zip.ZipOutputStream _s, string _filename, string _text)
        {
            // Text is encoded with Encoding.Default, so the stored bytes depend on the runtime and
            // machine that run Zip.
            byte[] buffer = System.Text.Encoding.Default.GetBytes(_text);
            addFile(_filename, buffer.Length, buffer);
        }
        /// <summary>
        /// 添加文本内容
        /// </summary>
        /// <param name="_filename"></param>
        /// <param name="_text"></param>
        public void AddText(string _filename, string _text)
        {
            // Keyed by entry name, so adding the same name again replaces the earlier text.
            // Hashtable order, not insertion order, decides the order of text entries in the
            // archive.
            Texts[_filename] = _text;
        }
        /// <summary>
        /// 解压文件
        /// </summary>
        public void Unzip()
        {
            string rootpath = unzipdir;
            using (FileStream reader = File.OpenRead(this.zipname))
            {
                ICSharpCode.SharpZipLib.Zip.ZipInputStream stream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(reader);
                stream.Password = this.password;
                ICSharpCode.SharpZipLib.Zip.ZipEntry entry;
                while ((entry = stream.GetNextEntry()) != null)
                {
                    // Entry names are joined onto the root and checked by IsUnderFolder, so an
                    // entry such as ..\x.txt that resolves outside the root is skipped rather than
                    // written.
                    string directoryName = Path.Combine(rootpath, Path.GetDirectoryName(entry.Name));
                    string fileName = Path.Combine(directoryName, Path.GetFileName(entry.Name));
                    //只解压位于解压目录之内的条目
                    if (!IsUnderFolder(rootpath, fileName))
                    {
                        continue;
                    }
                    //生成解压目录
                    Directory.CreateDirectory(directoryName);
                    //解压文件到指定的目录，目录条目只生成目录
                    if (Path.GetFileName(entry.Name) != String.Empty)
                    {
                        try
                        {
                            using (FileStream streamWriter = File.Create(fileName))
                            {
                                int size = 2048;
                                byte[] data = new byte[2048];
                                while (true)
                                {
                                    // Read returns 0 at the end of the current entry, which ends
                                    // this file.
                                    size = stream.Read(data, 0, data.Length);
                                    if (size > 0)
                                    {
                                        streamWriter.Write(data, 0, size);
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                streamWriter.Close();
                            }
                        }
                        catch (Exception e)
                        {
                            throw new Exception("解压" + entry.Name + "失败。" + e.Message);
                        }
                    }
                }
                stream.Close();
                reader.Close();
            }
        }

        /// <summary>
        /// An empty base means the current directory. The separator is appended so that D:\work
        /// does not match D:\work2, and GetFullPath resolves .. segments before the
        /// case-insensitive prefix test.
        /// </summary>
        private static bool IsUnderFolder(string baseFolder, string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 压缩
        /// </summary>
        public void Zip()
        {

            // CreateZip runs before the try, so if the archive cannot be created nothing is
            // finished. Once the archive is open, finally closes it even when an entry fails, and
            // the entries already written remain. The queues are not cleared, so a second call
            // writes the same content again.
            CreateZip();
            try
            {
                for (int j = 0; j < Files.Count; j++)
                {
                    String f = (String)Files[j];
                    addFile(f);
                }
                foreach (DictionaryEntry text in Texts)
                {
                    addText(s, (string)text.Key, (string)text.Value);
                }
            }
            finally
            {
                FinishZip();
            }
        }
        /// <summary>
        /// 执行压缩
        /// </summary>
        public void Run()
        {
            Zip();
        }
        /// <summary>
        /// 压缩后台进程ID
        /// </summary>
        public Guid BackgroundTaskID
        {
            set
            {
                _BackgroundTaskID = value;
            }
            get
            {
                return _BackgroundTaskID;
            }
        }
    }
}
