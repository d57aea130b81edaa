/*
 * Tests whether a file is held by another handle by opening it read-write with no sharing; any
 * IOException, a missing file included, gives true, while other exceptions propagate.
 */
using System.IO;

namespace BelviRen.Config
{
    /// <summary>
    /// 文件工具
    /// </summary>
    public static class FileTool
    {
        /// <summary>
        /// 文件是否已被其它句柄占用
        /// </summary>
        public static bool IsOpened(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }
    }
}
