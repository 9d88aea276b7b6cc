using System;
using System.IO;
using Fetch.Common.FileTransport;
using Xunit;

namespace Fetch.Common.Tests
{
    // Each case ends in a failure raised before the Access step, since reaching it ends the
    // test process under Mono
    public class ParseFileTests
    {
        private static string Data(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ParseFileData", name);
        }

        [Fact]
        public void MissingTemplateOrUnknownActionFailsTheFile()
        {
            string root = TestFolders.New();
            ParseFile noTemplate = new ParseFile(Data("comparison.xml"), Path.Combine(root, "none.xml"));
            Assert.Throws<FileNotFoundException>(() => noTemplate.parseFile(Data("package.xml"), root));

            string package = Path.Combine(root, "package.xml");
            File.WriteAllText(package, File.ReadAllText(Data("package.xml")).Replace("Action=\"Delete\"", "Action=\"Transfer\""));
            ParseFile parser = new ParseFile(Data("comparison.xml"), Data("template.xml"));
            Exception e = Assert.Throws<Exception>(() => parser.parseFile(package, root));
            Assert.Contains("P2", e.Message);
        }

        [Fact]
        public void EarlierPersonsPassAndALaterNonNumberNamesItsTableAndColumn()
        {
            // P1 has two job titles beside single Int32, DateTime, Decimal and Double fields, a
            // title whose Agent path selects nothing, and a sex whose only candidate's condition
            // fails; P2 has no fields; the comparison file holds comments everywhere; JobInfo's
            // sort_index has no Key
            string root = TestFolders.New();
            ParseFile parser = new ParseFile(Data("comparison.xml"), Data("template.xml"));
            Exception e = Assert.Throws<Exception>(() => parser.parseFile(Data("package.xml"), root));
            Assert.Equal("EmpInfo|EMP_NO字段数据为空或者不正确！", e.Message);
        }
    }
}
