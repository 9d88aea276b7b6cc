/*
 * Checks the file-transport helpers without a network: DES text and file encryption, parsing of
 * CODE and ARG tags and of dates, the MD5 hex string, typed values from both configuration
 * readers, and LogMessage's file output, filtering, Scale and backup rules.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using Fetch.Common.FileTransport;
using Xunit;

namespace Fetch.Common.Tests
{
    public class FileTransportRulesTests
    {
        [Fact]
        public void DesSecretRoundTripsTextAndFilesAndRejectsAWrongKey()
        {
            DESSecret des = new DESSecret();
            // The key runs past eight characters yet decrypts with its first eight alone, so
            // characters after the eighth play no part here.
            string encrypted = des.DesEncrypt("<CODE>UPLOAD001</CODE><ARG>工资.xls</ARG>", "key12345-extra");
            Assert.Equal("<CODE>UPLOAD001</CODE><ARG>工资.xls</ARG>", des.DesDecrypt(encrypted, "key12345"));
            Assert.ThrowsAny<CryptographicException>(() => des.DesDecrypt(encrypted, "otherkey"));

            string root = TestFolders.New();
            File.WriteAllText(Path.Combine(root, "in.txt"), "人员名单");
            Assert.True(des.DesEncrypt(Path.Combine(root, "in.txt"), Path.Combine(root, "enc.bin"), "filekey1"));
            Assert.True(des.DesDecrypt(Path.Combine(root, "enc.bin"), Path.Combine(root, "out.txt"), "filekey1"));
            Assert.Equal("人员名单", File.ReadAllText(Path.Combine(root, "out.txt")));
            // A wrong key or a missing input file gives false rather than an exception.
            Assert.False(des.DesDecrypt(Path.Combine(root, "enc.bin"), Path.Combine(root, "bad.txt"), "otherkey"));
            Assert.False(des.DesEncrypt(Path.Combine(root, "none.txt"), Path.Combine(root, "x.bin"), "filekey1"));
        }

        [Fact]
        public void ToolsReadsMessagesAndDates()
        {
            // Spaces inside the tag brackets are still matched, but getCode keeps the spaces
            // around the value, hence the Trim.
            string msg = "<CODE> DOWNLOAD001 </CODE><ARG>a.txt</ARG>< ARG >18602</ARG>";
            Assert.Equal("DOWNLOAD001", Tools.getCode(msg).Trim());
            Assert.Equal(new string[] { "a.txt", "18602" }, Tools.getArgs(msg, "ARG"));
            Assert.Null(Tools.getCode("no code here"));

            Assert.True(Tools.isDate("2026-12-14"));
            Assert.True(Tools.isDate("2026/1/31"));
            Assert.True(Tools.isDate("20261214"));
            // The dash, slash and eight-digit forms pass; a month of 13, a day of 32 and a missing
            // day fail.
            Assert.False(Tools.isDate("2026-13-01"));
            Assert.False(Tools.isDate("20261232"));
            Assert.False(Tools.isDate("2026-12"));
            Assert.False(Tools.isDate("abc"));
            // Month and day are padded into yyyyMMdd order: 2026-1-5 becomes 20260105.
            Assert.Equal(20260105, Tools.parseDateToInt("2026-1-5"));

            // every byte of the digest takes two hex digits
            string file = Path.Combine(TestFolders.New(), "a.txt");
            File.WriteAllText(file, "人员名单");
            using (MD5 md5 = MD5.Create())
                Assert.Equal(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", ""), Tools.createFileMD5Code(file));
        }

        [Fact]
        public void SysConfigurationVectorGivesTypedValuesAndReportsAMissingFile()
        {
            string root = TestFolders.New();
            LogMessage log = new LogMessage();
            // TestConfig.Write takes triples of item name, type name and value; the type decides
            // what getConfigValue returns, here an int and a string.
            SysConfigurationVector configs = new SysConfigurationVector(TestConfig.Write(Path.Combine(root, "c.xml"),
                "ServerPort", "System.Int32", "18601",
                "ServerIP", "System.String", "127.0.0.1"), log);
            Assert.Equal(18601, (int)configs.getConfigValue("ServerPort"));
            Assert.Equal("127.0.0.1", configs.getConfigValue("ServerIP"));
            Assert.Null(configs.getConfigValue("Missing"));
            Assert.Equal(2, configs.getConfigs().Count);

            // A missing file both throws and leaves its name in the last log entry.
            Assert.Throws<FileNotFoundException>(() => new SysConfigurationVector(Path.Combine(root, "none.xml"), log));
            Assert.Contains("none.xml", ((Logger)log[log.Count - 1]).Msg);
        }

        [Fact]
        public void MsgConfigurationVectorFindsEntriesByCodeName()
        {
            string path = Path.Combine(TestFolders.New(), "msg.xml");
            File.WriteAllText(path, "<ROOT><CODE NAME=\"UPLOAD001\" CLASS=\"Srv\" METHOD=\"upload\">上传请求</CODE>"
                + "<CODE NAME=\"ERROR001\" CLASS=\"Srv\" METHOD=\"error\">格式错误</CODE></ROOT>");
            MSGConfigurationVector configs = new MSGConfigurationVector(path);
            Assert.Equal("上传请求", configs.getConfigValue("UPLOAD001"));
            // Entries are found by their NAME attribute; the value is the element text, and METHOD
            // becomes MethodName.
            Assert.Equal("error", ((MSGConfiguration)configs.getConfiguration("ERROR001")).MethodName);
            Assert.Null(configs.getConfigValue("NONE"));
            Assert.Throws<FileNotFoundException>(() => new MSGConfigurationVector(path + ".missing"));
        }

        [Fact]
        public void LogMessageWritesItsFileAndPicksEntriesByTypeAndPeriod()
        {
            string path = Path.Combine(TestFolders.New(), "run.log");
            LogMessage log = new LogMessage(path);
            // One second back covers the clock's resolution, so all three entries fall inside the
            // period.
            DateTime before = DateTime.Now.AddSeconds(-1);
            log.Add("started");
            log.AddERROR("disk full");
            log.AddWARNNING("slow");

            string[] lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            // Each entry is one line ending in its kind and message, followed by a full stop.
            Assert.EndsWith("[ERROR]:disk full.", lines[1]);
            ArrayList errors = log.getERRORLogs();
            Assert.Single(errors);
            Assert.Equal("disk full", ((Logger)errors[0]).Msg);
            Assert.Equal(3, log.getPeriodLogs(before, DateTime.Now.AddSeconds(1)).Count);
            Assert.Empty(log.getPeriodLogs(before.AddDays(-2), before.AddDays(-1)));

            // Scale records the chosen kinds alone
            log.Scale = new int[] { LogMessage.RECORD_ERROR };
            log.AddERROR("read failed");
            log.AddFATAL("no disk");
            log.Add("idle");
            log.Scale = new int[] { LogMessage.RECORD_FATAL };
            log.AddFATAL("no memory");
            log.AddERROR("write failed");
            // Only "read failed" joined "disk full" among errors and only "no memory" among
            // fatals; the other entries never reached the file, so it holds 3 plus 2 lines.
            Assert.Equal(2, log.getERRORLogs().Count);
            Assert.Equal("no memory", ((Logger)log.getFATALLogs()[0]).Msg);
            Assert.Equal(5, File.ReadAllLines(path).Length);

            // a log over 10 MB moves to a backup named by the day, a second time beside the first
            log.Scale = new int[] { LogMessage.RECORD_ALL };
            for (int i = 0; i < 2; i++)
            {
                // A length of 10485761 bytes puts the file just over the limit, so the next Add
                // moves it away and starts a fresh file holding only the new line.
                using (FileStream f = File.OpenWrite(path))
                    f.SetLength(10 * 1024 * 1024 + 1);
                log.Add("after backup " + i);
                Assert.Single(File.ReadAllLines(path));
            }
            // Two matching backups show the second move did not overwrite the first.
            Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(path), "run2*.log").Length);
        }
    }
}
