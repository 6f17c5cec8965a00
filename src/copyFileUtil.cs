/*
 * Copies an update directory tree onto the application directory, overwriting existing files.
 * doCopyFiles first sleeps four seconds and then calls recurseCopy. recurseCopy creates the target
 * directory if needed and copies each file with up to three attempts. It then recurses into each
 * subdirectory, using a target path built by genPath. Any exception that escapes is printed and
 * turned into a false result, while a full pass returns true.
 */
using System;
using System.IO;
using System.Threading;

namespace update
{
    class CopyFileUtil
    {
        public static readonly string Slash = @"/";
        public static readonly string Backslash = @"\";

        public static bool doCopyFiles(string sourceFolder, string targetFolder)
        {
            try
            {
                // 先睡上4s，等待升级程序退出
                Thread.Sleep(4000);
                //复制目录中的文件
                recurseCopy(sourceFolder, targetFolder);


                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /*
         * 将文件从指定源目录复制指定到目标目录
         * (文件会进行逐个覆盖)
         */
        private static void recurseCopy(string sourceFolder, string targetFolder)
        {
            // 如果目标目录不存在则创建一个
            if (!Directory.Exists(targetFolder))
            {
                Directory.CreateDirectory(targetFolder);
            }

            // 获取源目录
            var di = new DirectoryInfo(sourceFolder);

            // 复制子文件
            foreach (var fi in di.GetFiles())
            {
                // 子文件复制重试三次，以防系统还没从idle状态中恢复过来
                for (var i = 0; i < 3; i++)
                {
                    try
                    {
                        // 路径标准化
                        var filePath = genPath(targetFolder, fi.Name);
                        fi.CopyTo(filePath, true);
                    }
                    catch (Exception e)
                    {
                        // 等待5秒再进行重试
                        Thread.Sleep(5000);
                        // After the third failed attempt (i = 2) the error is rethrown and the
                        // whole copy stops. A file that keeps failing therefore costs 15 seconds
                        // of waits before doCopyFiles returns false.
                        if (i >= 2)
                        {
                            throw e;
                        }
                        continue;
                    }
                    // Reached only when CopyTo succeeds, which leaves the retry loop and moves on
                    // to the next file.
                    break;
                }
            }

            // 复制子目录
            foreach (var diSourceSubDir in di.GetDirectories())
            {
                // 路径标准化
                var subTargetFolder = genPath(targetFolder, diSourceSubDir.Name);               
                // A folder's files are copied before its subfolders are visited, so an error in a
                // subfolder comes after the parent's files are already replaced.
                recurseCopy(diSourceSubDir.FullName, subTargetFolder);
            }

        }

        //生成正确的路径
        public static string genPath(string start, string name)
        {
            // Joins the parts with a forward slash and no trimming, so start "C:\app\" and name
            // "a.dll" give "C:\app\/a.dll".
            return start + Slash + name;
        }
    }
}
