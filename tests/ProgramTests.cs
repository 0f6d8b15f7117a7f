/*
 * Tests the console program end to end through its standard output, and directly through its
 * static helpers runCmdNoFileCheck, GetNewestFile and WriteToLog. Each test works in its own
 * folder from NewFolder. The registry test points Mono's file-backed registry at that folder
 * through MONO_REGISTRY_PATH, both in this process, which writes the values, and in the child mono
 * process, which reads them. Values must be flushed before the child starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace ConsoleApplication6
{
    public class ProgramTests
    {
        const string Winlogon = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
        const string PoliciesSystem = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        static string NewFolder()
        {
            // A GUID name keeps folders from different tests and runs apart.
            string sPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        /// <summary>
        /// Runs the built program under mono and returns everything it printed.
        /// </summary>
        static string Start(string sRegistryPath)
        {
            // Quoting the assembly path keeps a path with spaces as one argument.
            var oStartInfo = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\"");
            oStartInfo.UseShellExecute = false;
            oStartInfo.RedirectStandardOutput = true;
            oStartInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = sRegistryPath;
            using (Process oProcess = Process.Start(oStartInfo))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // pipe.
                string sOutput = oProcess.StandardOutput.ReadToEnd();
                oProcess.WaitForExit();
                return sOutput;
            }
        }

        /// <summary>
        /// The key name must begin with HKEY_LOCAL_MACHINE\, because that prefix is cut off to
        /// reopen the key under Registry.LocalMachine for the flush.
        /// </summary>
        static void SetValue(string sKeyName, string sValueName, object oValue, RegistryValueKind kind)
        {
            Registry.SetValue(sKeyName, sValueName, oValue, kind);
            // Mono's file registry writes a key's values.xml a few seconds later unless flushed.
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(sKeyName.Substring(@"HKEY_LOCAL_MACHINE\".Length)))
            {
                oKey.Flush();
            }
        }

        [Fact]
        public void StartPrintsTheLegalNoticeReportFromTheRegistry()
        {
            string sRegistryPath = NewFolder();
            // Set in this process as well, so Registry.SetValue writes into the temporary folder
            // and not the user's own Mono registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", sRegistryPath);
            SetValue(Winlogon, "LegalNoticeCaption", "Winlogon caption", RegistryValueKind.String);
            SetValue(Winlogon, "LegalNoticeText", "Winlogon text", RegistryValueKind.String);
            SetValue(PoliciesSystem, "LegalNoticeCaption", "Policies caption", RegistryValueKind.String);

            string sOutput = Start(sRegistryPath);

            Assert.Contains(@"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\LegalNoticeCaption = Winlogon caption", sOutput);
            Assert.Contains(@"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon\LegalNoticeText = Winlogon text", sOutput);
            Assert.Contains(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System\LegalNoticeCaption = Policies caption", sOutput);
            // A value that is absent is reported as not-found rather than ending the report.
            Assert.Contains(@"HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System\LegalNoticeText = not-found", sOutput);

            // A DWord where the program reads text makes the second run fail. The output then has
            // a line starting with FAIL and the InvalidCastException, and none of the earlier
            // values.
            SetValue(PoliciesSystem, "LegalNoticeText", 1, RegistryValueKind.DWord);

            sOutput = Start(sRegistryPath);

            Assert.Contains(Environment.NewLine + "FAIL ", sOutput);
            Assert.DoesNotContain("Winlogon caption", sOutput);
            Assert.Contains("InvalidCastException", sOutput);
        }

        [Fact]
        public void RunCmdNoFileCheckReturnsTheCommandLineAndItsOutput()
        {
            // The result is a newline, the command line, a newline, a space and then the output.
            // An unknown command returns text naming an exception instead of throwing.
            Assert.Equal("\necho hello\n hello\n", Program.runCmdNoFileCheck("echo", "hello"));
            Assert.Contains("Exception", Program.runCmdNoFileCheck("no-such-command-here", ""));
        }

        [Fact]
        public void GetNewestFileFindsTheNewestFileInTheTree()
        {
            string sRoot = NewFolder();
            string sDeep = Directory.CreateDirectory(Path.Combine(sRoot, @"a/b")).FullName;
            Directory.CreateDirectory(Path.Combine(sRoot, "empty"));
            // Directories that hold no files, even nested ones, give null.
            Assert.Null(Program.GetNewestFile(new DirectoryInfo(sRoot)));

            File.WriteAllText(Path.Combine(sRoot, "old.txt"), "");
            // Backdating the top-level file makes the file two levels down the newest, so the
            // search has to descend.
            File.SetLastWriteTime(Path.Combine(sRoot, "old.txt"), DateTime.Now.AddDays(-1));
            File.WriteAllText(Path.Combine(sDeep, "new.txt"), "");

            Assert.Equal("new.txt", Program.GetNewestFile(new DirectoryInfo(sRoot)).Name);
        }

        [Fact]
        public void WriteToLogAppendsLinesAndFailsOnAMissingFolder()
        {
            string sLog = Path.Combine(NewFolder(), "log.txt");

            Assert.True(Program.WriteToLog(sLog, "first", false));
            // Appending adds a "time - text" line, while the first call writes the text bare.
            Assert.True(Program.WriteToLog(sLog, "second", true));

            string[] aLines = File.ReadAllLines(sLog);
            Assert.Equal(2, aLines.Length);
            Assert.Equal("first", aLines[0]);
            Assert.EndsWith(" - second", aLines[1]);
            Assert.True(DateTime.TryParse(aLines[1].Substring(0, aLines[1].Length - " - second".Length), out _));
            // A missing folder gives false rather than an exception.
            Assert.False(Program.WriteToLog(Path.Combine(sLog + ".missing", "log.txt"), "text", false));
        }
    }
}
