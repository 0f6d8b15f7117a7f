/*
 * Reads the logon legal-notice caption and text from two registry locations and prints them as one
 * block, then waits for Enter when a debugger is attached. The other static helpers each stand
 * alone and share no state: one runs a process and captures its standard output, one finds the
 * most recently written file under a folder tree, and one appends a line to a text file.
 */
using System;
using System.Linq;
using System.IO; //added for streamwriter

namespace ConsoleApplication6
{
    class Program
    {
        static void Main(string[] args)
        {
            // Element 0 of the command-line arguments is the program's own path, so
            // "C:\tools\app.exe" gives "C:\tools\app.exe.txt".
            string sNameAndPathExe = Environment.GetCommandLineArgs()[0];
            string sNameAndPathExeTxt = sNameAndPathExe + ".txt";
            string strCrLf = "\r\n";
            string strPathLogs = @"C:\Users\All Users\Sophos\Remote Management System\3\Agent\Logs";
            string strFileNameNewest = "";
            string strStatus = "";
            string strSophosMsg0 = "NoRouterIORException: Caught MSClient::Connect: failed to get router's IOR from supplied address and port.";
            string strSophosMsg1 = "MSClient::Connect: failed to get router's IOR from supplied address and port.";
            string strSophosMsg2 = "failed to get router's IOR from supplied address and port.";
            string strSophosMsg3 = "SAV is running";
            string strRegSophosRouter = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Sophos\Messaging System\Router";

            var directory = new DirectoryInfo(strPathLogs);
            string strFileInfo = "";
            string strCmdTelnet = @"telnet.exe -f c:\rs-pkgs\ice\sophosTelnetResults.txt {IP} 8192";
            string strCheckBatch = @"c:\rs-pkgs\ice\sophoscheck.bat";
            string strTelnetResults = @"c:\rs-pkgs\ice\sophosTelnetResults.txt ";
            System.Console.WriteLine(sGetFromRegistryLegalNoticeCaptionAndText());
            bool blnDoOnce = true;

            // The pause keeps the console window open under a debugger until Enter is pressed.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                System.Console.ReadLine();
            }

        }

        /// <summary>
        /// Shell execution is turned off so that standard output can be redirected. The result
        /// starts with the command line, so runCmdNoFileCheck("ipconfig", "/all") returns
        /// "\nipconfig /all\n " followed by the output. Any exception, such as a missing
        /// executable, is printed and its text returned as the result, so a caller cannot tell
        /// failure from output by type.
        /// </summary>
        public static string runCmdNoFileCheck(string sCmd1, string sArguments)
        {
            try
            {
                System.Diagnostics.Process oCmd1 = new System.Diagnostics.Process();
                oCmd1.StartInfo.UseShellExecute = false;
                oCmd1.StartInfo.RedirectStandardOutput = true;
                oCmd1.StartInfo.FileName = sCmd1;
                oCmd1.StartInfo.Arguments = sArguments;
                oCmd1.Start();
                // ReadToEnd blocks until the child closes its output; the process is then waited on
                // and disposed, and its exit code is not checked.
                string strOutput = "\n" + sCmd1 + " " + sArguments + "\n " + oCmd1.StandardOutput.ReadToEnd();
                oCmd1.WaitForExit();
                oCmd1.Dispose();
                return strOutput;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.ToString());
                return ex.ToString();
            }
        }

        /// <summary>
        /// Each subdirectory adds its own newest file, found recursively, or null if it holds none.
        /// Nulls sort as DateTime.MinValue, so a folder with a.txt at 10:00 and a subfolder with
        /// b.txt at 11:00 yields b.txt. A tree with no files yields null. An unreadable folder
        /// throws to the caller.
        /// </summary>
        public static FileInfo GetNewestFile(DirectoryInfo directory)
        {
            return directory.GetFiles()
                .Union(directory.GetDirectories().Select(d => GetNewestFile(d)))
                .OrderByDescending(f => (f == null ? DateTime.MinValue : f.LastWriteTime))
                .FirstOrDefault();
        }

        /// <summary>
        /// The stream opens in append mode and creates the file if it is absent. Returns false
        /// after printing the exception, and true otherwise. With bIncludeDate, the line takes the
        /// form "&lt;local time&gt; - text", formatted by the current culture.
        /// </summary>
        public static Boolean WriteToLog(string sFileName, string sInputText, Boolean bIncludeDate)
        {
            try
            {
                StreamWriter sw = new StreamWriter(sFileName, true);
                if (bIncludeDate)
                {
                    sw.WriteLine(DateTime.Now.ToString() + " - " + sInputText);
                }
                else
                {
                    sw.WriteLine(sInputText);
                }
                //Close the file
                sw.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} Exception caught.", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each line reads "HKLM\...\Name = value". GetValue gives "not-found" when the key exists
        /// but lacks the value, and null when the key is absent. A null value concatenates as an
        /// empty string.
        /// </summary>
        public static string sGetFromRegistryLegalNoticeCaptionAndText()
        {
            string sMessage = "";
            string sResults = "";
            string strRegWinlogon = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";
            string strRegPoliciesSystem = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";
            string strRegLegalNoticeCaption = "LegalNoticeCaption";
            string strRegLegalNoticeText = "LegalNoticeText";

            try
            {
                // The string cast throws if the stored value is not a string, such as a DWORD, and
                // control jumps to the catch.
                sResults += strRegWinlogon.Replace(@"HKEY_LOCAL_MACHINE", @"HKLM") + @"\" + strRegLegalNoticeCaption + " = " + (string)Microsoft.Win32.Registry.GetValue(strRegWinlogon, strRegLegalNoticeCaption, "not-found") + Environment.NewLine;
                sResults += strRegWinlogon.Replace(@"HKEY_LOCAL_MACHINE", @"HKLM") + @"\" + strRegLegalNoticeText + " = " + (string)Microsoft.Win32.Registry.GetValue(strRegWinlogon, strRegLegalNoticeText, "not-found") + Environment.NewLine;
                sResults += strRegPoliciesSystem.Replace(@"HKEY_LOCAL_MACHINE", @"HKLM") + @"\" + strRegLegalNoticeCaption + " = " + (string)Microsoft.Win32.Registry.GetValue(strRegPoliciesSystem, strRegLegalNoticeCaption, "not-found") + Environment.NewLine;
                sResults += strRegPoliciesSystem.Replace(@"HKEY_LOCAL_MACHINE", @"HKLM") + @"\" + strRegLegalNoticeText + " = " + (string)Microsoft.Win32.Registry.GetValue(strRegPoliciesSystem, strRegLegalNoticeText, "not-found") + Environment.NewLine;
            }
            catch (Exception ex)
            {
                // Any lines already gathered are discarded and replaced by this fixed message plus
                // the exception text.
                sResults = @"FAIL HKLM\SOFTWARE\Gallerel\ICE NOT found" + Environment.NewLine + ex.ToString();
                Console.WriteLine(sMessage);
                Console.WriteLine();
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Console.ReadLine();
                }
            }

            return sResults;
        }
    }
}
