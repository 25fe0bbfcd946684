/*
 * Thin wrappers over System.IO for existence checks, directory creation and deletion on plain file
 * paths.
 */
using System.IO;

namespace Welrovo.Util
{
    /// <summary>
    /// 文件工具（路径为普通文件路径）
    /// </summary>
    public class Utils
    {
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// 目录不存在时创建（包括上级目录）
        /// </summary>
        public static void CreateDirectory(string path)
        {
            // Directory.CreateDirectory also creates any missing parent directories.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// 文件不存在时不做处理
        /// </summary>
        public static void DeleteFile(string path)
        {
            // The File.Exists check makes deleting a missing file a no-op.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
