/*
 * Constructs AutoCadRegistry with the process working directory moved to the temp folder and
 * asserts that nothing is thrown. The finally block puts the directory back, because it is shared
 * by the whole process and other tests run there too.
 */
using SetAutoCADLib.AddinManager.Service;
using System;
using System.IO;
using Xunit;

namespace BelviRen.Tests
{
    /// <summary>
    /// 插件管理器的版本文件；注册表只在 Windows 上有，这里不运行
    /// </summary>
    public class AddinManagerTests
    {
        [Fact]
        public void VersionsFile_IsFoundFromAnyWorkingDirectory()
        {
            var workingDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            try
            {
                Assert.Null(Record.Exception(() => new AutoCadRegistry()));
            }
            finally
            {
                Environment.CurrentDirectory = workingDir;
            }
        }
    }
}
