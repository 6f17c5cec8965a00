/*
 * Applies a downloaded update, but only when started with at least one argument; the argument
 * values themselves are never read. It checks that the update subfolder exists under the
 * application's base directory, has CopyFileUtil copy its contents over the base directory, and
 * then deletes the subfolder only if the copy succeeded. On failure it prints a message and
 * waits for a key. Otherwise it starts the main executable.
 */
using System;

namespace update
{
    class Program
    {
        static readonly string SourceFolder = "update";
        static readonly string RestartFileName = "baby-info-spider.exe";//重启的文件名

        static void Main(string[] args)
        {
            // Used as the restart arguments, so the main program is started with no arguments.
            string option = "";
            //update文件夹
            string sourceFolder = AppDomain.CurrentDomain.BaseDirectory + SourceFolder;
            //指定当前目录
            string targetFolder = AppDomain.CurrentDomain.BaseDirectory;
            //程序重启目录及正执行的文件名，e:/baby-info/baby-info-spider.exe
            string restartPath = AppDomain.CurrentDomain.BaseDirectory + RestartFileName;

            // With no arguments nothing is checked, copied or deleted.
            if (args == null || args.Length == 0)
                return;

            //程序重启的目录及启动的文件名
            restartPath = AppDomain.CurrentDomain.BaseDirectory + "天小猫纵横.exe";
            //指定更新文件夹是否存在
            if (!System.IO.Directory.Exists(sourceFolder))
            {
                Console.WriteLine("找不到路径:{0}", sourceFolder);
                // A missing update folder ends the run before any copy or delete happens.
                return;
            }

            // 将下载下来的文件全部复制到原始目录
            var success = CopyFileUtil.doCopyFiles(sourceFolder, targetFolder);

            // 删除下载目录(即update)，复制失败时保留以便重试
            if (success)
                System.IO.Directory.Delete(sourceFolder, true);

            //失败提示并结束
            if (!success)
            {
                // The update folder is kept, so the update can be tried again; any files
                // overwritten before the error stay replaced until then.
                Console.WriteLine("文件更新失败");
                // Keeps the console open until a key is pressed, so the message can be read.
                Console.ReadKey();
                return;
            }


            //重启程序
            try
            {
                //开启一个新进程启动新程序
                var proc = new System.Diagnostics.Process()
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo()
                    {
                        FileName = restartPath,

                        Arguments = option,

                        UseShellExecute = false
                    }
                };
                //启动新进程
                proc.Start();
                Console.WriteLine("正在启动" + restartPath + "，请稍后。。。");
                // Gives one second for the message to be seen before this process exits.
                System.Threading.Thread.Sleep(1000);
            }
            catch
            {
                Console.WriteLine("软件启动失败");
            }
        }
    }
}
