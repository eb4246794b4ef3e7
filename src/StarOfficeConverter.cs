/*
 * Starts a headless soffice process that accepts socket connections on port 8100. It converts a
 * document to PDF through a Python script kept beside soffice, then ends that process after five
 * idle minutes. All state is static: processID holds the process started here, and starOfficeTimer
 * is replaced after every conversion attempt, so each conversion restarts the countdown.
 * isServiceRunning and endTheService match a process only when its name contains "soffice" and its
 * id equals processID. convertToPDF does not start the service itself; runSOfficeService is the
 * separate call for that.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;

namespace ZensaVel
{
    class StarOfficeConverter
    {
        /// <summary>
        /// Directory holding soffice.exe, python and DocumentConverter.py; it ends in a backslash
        /// so file names can be appended directly.
        /// </summary>
        public static String OPEN_OFFICE_PATH;
        /// <summary>
        /// Stays -1 until runSOfficeService starts a process, so id lookups match nothing before
        /// then.
        /// </summary>
        public static int processID;
        private static System.Timers.Timer starOfficeTimer;
        static StarOfficeConverter()
        {
            processID = -1;
            starOfficeTimer = null;
            OPEN_OFFICE_PATH = System.IO.Path.GetDirectoryName((Process.GetCurrentProcess()).MainModule.FileName) + "\\openoffice\\program\\";
        }
        public static bool runSOfficeService()
        {
            bool success = false;
            // Makes up to two launch attempts; each starts soffice and polls for it once a second
            // for up to ten seconds, returning true as soon as it is seen.
            for (int j = 0; j < 2; j++)
            {
                try
                {
                    if (isServiceRunning(processID))
                        return true;
                    // Gives up at once, without a second attempt, when the executable is not
                    // present.
                    if (!File.Exists(OPEN_OFFICE_PATH + "soffice.exe"))
                        return false;
                    Process officeProc = Process.Start("\"" + OPEN_OFFICE_PATH + "soffice.exe\"", "-accept=\"socket,port=8100;urp;\" -nologo -headless -nofirststartwizard");
                    processID = officeProc.Id;
                    for (int i = 0; i < 10; i++)
                    {
                        if (isServiceRunning(processID))
                            return true;
                        Thread.Sleep(1000);
                    }
                }
                catch (Exception e)
                {
                    System.Console.Out.Write(e.ToString());
                    success = false;
                }
                success = false;
            }
            return success;
            
        }
        public static void starOfficeTimer_Elapsed(Object source, ElapsedEventArgs e)
        {
            endTheService();
        }
        private static bool isServiceRunning(int id)
        {
            try
            {
                foreach (Process proc in Process.GetProcesses())
                {
                    if ((proc.ProcessName.Contains("soffice")) && (proc.Id == id))
                        return true;
                }
            }
            catch (Exception e)
            {
                System.Console.Out.Write(e.ToString());
                return false;
            }
            return false;
        }
        public static void endTheService()
        {
            try
            {
                foreach (Process proc in Process.GetProcesses())
                {
                    // Kills only the process started by runSOfficeService; any other soffice
                    // process is left running.
                    if ((proc.ProcessName.Contains("soffice")) && (proc.Id == processID))
                        proc.Kill();
                }
            }
            catch (Exception)
            {

            }
            
        }
        
        public static bool convertToPDF(string fileName, string outputFileName)
        {
            bool success = false;
            // Makes up to three attempts, one second apart; success is judged only by whether the
            // output file exists once the script has exited.
            for (int j = 0; j < 3; j++)
            {
                try
                {
                    // Stops the pending idle timer so the service is not killed while this
                    // conversion runs.
                    if (starOfficeTimer != null)
                        starOfficeTimer.Stop();
                    Process oProcess = new Process();
                    oProcess.StartInfo.FileName = "\"" + OPEN_OFFICE_PATH + "python\"";
                    oProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    oProcess.StartInfo.UseShellExecute = false;
                    oProcess.StartInfo.CreateNoWindow = true;
                    oProcess.StartInfo.Arguments = "\"" + OPEN_OFFICE_PATH + "DocumentConverter.py\" \"" + fileName + "\" \"" + outputFileName + "\"";
                    oProcess.Start();
                    oProcess.WaitForExit();
                    oProcess.Dispose();
                    // One-shot timer: 300000 ms is five minutes after this conversion, after which
                    // starOfficeTimer_Elapsed ends the service.
                    starOfficeTimer = new System.Timers.Timer();
                    starOfficeTimer.Interval = 300000;
                    starOfficeTimer.AutoReset = false;
                    starOfficeTimer.Elapsed += new ElapsedEventHandler(starOfficeTimer_Elapsed);
                    starOfficeTimer.Start();
                    if (File.Exists(outputFileName))
                        return true;
                    success = false;
                }
                catch (Exception)
                {
                    success = false;
                }
                Thread.Sleep(1000);
            }
            return success;
        }

    }
}
