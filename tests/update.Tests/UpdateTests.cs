/*
 * These tests run the update program as its own dotnet process against a throwaway app folder that
 * the constructor builds for each test. The folder holds the program's files, an old readme, and
 * an update folder containing a new readme and a file in a subfolder. Each test calls Run, then
 * checks file contents, whether the update folder still exists, and the printed output. Dispose
 * deletes the whole folder afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace update.Tests
{
    public class UpdateTests : IDisposable
    {
        const string MainProgram = "天小猫纵横.exe";
        /// <summary>
        /// The GUID in "N" format gives each test instance its own folder, and xUnit creates a new
        /// instance for every test, so tests never share files.
        /// </summary>
        readonly string app = Path.Combine(Path.GetTempPath(), "update-test-" + Guid.NewGuid().ToString("N"));
        readonly string updateFolder;

        public UpdateTests()
        {
            updateFolder = Path.Combine(app, "update");
            Directory.CreateDirectory(app);
            // These three files are what dotnet needs to start update.dll from the copy, so the
            // program's own location is the app folder.
            foreach (var name in new[] { "update.dll", "update.runtimeconfig.json", "update.deps.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(app, name));
            File.WriteAllText(Path.Combine(app, "readme.txt"), "old");
            Directory.CreateDirectory(Path.Combine(updateFolder, "lib"));
            File.WriteAllText(Path.Combine(updateFolder, "readme.txt"), "new");
            File.WriteAllText(Path.Combine(updateFolder, "lib", "a.txt"), "sub");
        }

        public void Dispose() => Directory.Delete(app, true);

        // Runs the program as the main program does, from inside the app folder, and returns what it printed.
        string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(app, "update.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var proc = Process.Start(start);
            // Stdout is read asynchronously while stderr is drained, so neither pipe can fill up
            // and stall the child process.
            var output = proc.StandardOutput.ReadToEndAsync();
            proc.StandardError.ReadToEnd();
            proc.WaitForExit();
            return output.Result;
        }

        [Fact]
        public void AppliesUpdateAndRestartsMainProgram()
        {
            // The main program is placed only in the update folder, so it reaches the app folder
            // only if the update is copied across.
            File.Copy(Path.Combine(AppContext.BaseDirectory, MainProgram), Path.Combine(updateFolder, MainProgram));

            var output = Run("go");

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "readme.txt")));
            Assert.Equal("sub", File.ReadAllText(Path.Combine(app, "lib", "a.txt")));
            Assert.False(Directory.Exists(updateFolder));
            // The printed path must lie in the app folder, not in the update folder.
            Assert.Contains("main program started: " + Path.Combine(app, MainProgram), output);
            Assert.Contains("正在启动", output);
        }

        [Fact]
        public void WithoutArgumentChangesNothing()
        {
            // With no argument, the program must leave both the old readme and the update folder
            // untouched.
            Run();

            Assert.Equal("old", File.ReadAllText(Path.Combine(app, "readme.txt")));
            Assert.True(Directory.Exists(updateFolder));
        }

        [Fact]
        public void WithoutUpdateFolderSaysSo()
        {
            Directory.Delete(updateFolder, true);

            Assert.Contains("找不到路径", Run("go"));
        }

        [Fact]
        public void MissingMainProgramIsReportedAfterCopy()
        {
            var output = Run("go");

            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "readme.txt")));
            Assert.False(Directory.Exists(updateFolder));
            Assert.Contains("软件启动失败", output);
        }

        [Fact]
        public void FailedCopyIsReportedAfterThreeTries()
        {
            // A directory in the app folder where the update holds a file of that name cannot be overwritten.
            Directory.CreateDirectory(Path.Combine(app, "data"));
            File.WriteAllText(Path.Combine(updateFolder, "data"), "file");

            var watch = Stopwatch.StartNew();
            var output = Run("go");

            // Fifteen seconds is the lower bound for three tries with a 5 s wait each.
            Assert.True(watch.Elapsed >= TimeSpan.FromSeconds(15), "three tries wait 5 s each");
            Assert.Contains(Path.Combine(app, "data"), output);
            Assert.Contains("文件更新失败", output);
            // After the failed copy, the update folder and its new readme are still in place.
            Assert.Equal("new", File.ReadAllText(Path.Combine(updateFolder, "readme.txt")));
        }
    }
}
