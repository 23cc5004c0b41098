/*
 * Launches one of two download tools after clearing the screen and warning the user. Main hides
 * its own console by title, waits about five seconds while pumping messages, then hides and closes
 * the window titled "Alririo Liquid Tool" if it is open. It shows the text of Msg.txt in a message
 * box; after OK, the Backup_State entry in RestartProgramInfo.rpi picks ReStart.exe or the single
 * download tool. Every step runs in one try block, so the first failure ends the run with its
 * message.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Call_Download_Tool
{
    class Program
    {
        /// <summary>
        /// A null class name matches windows of any class, so only the exact title is compared.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr FindWindow(
       string lpClassName,
           string lpWindowName);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        static extern int SendMessage(
            int hWnd,      
            int Msg,     
            int wParam, 
            int lParam);  
        const int WM_KEYDOWN = 0x100;
        const int WM_KEYUP = 0x101;
        /// <summary>
        /// Sending WM_SYSCOMMAND with SC_CLOSE asks the window to close as if Close had been picked
        /// from its system menu.
        /// </summary>
        const int WM_SYSCOMMAND = 0x112;
        const int SC_CLOSE = 0xF060;
        static void Main(string[] args)
        {
            Process l_Process = new Process();
            try
            {
                // The title must be set before FindWindow below, which locates this console by
                // that same string.
                Console.Title = "Call Alririo Liquid Download Tool";
                IntPtr l_ConsoleWindow = Program.FindWindow(null, "Call Alririo Liquid Download Tool");
                if (l_ConsoleWindow != IntPtr.Zero)
                {
                    // A ShowWindow command of 0 (SW_HIDE) hides the console without closing it.
                    ShowWindow(l_ConsoleWindow, 0);
                }
                // 500 passes of 10 ms give roughly a five-second delay while Application.DoEvents
                // keeps messages flowing.
                int l_WaitCount = 0;
                do
                {
                    System.Threading.Thread.Sleep(10);
                    Application.DoEvents();
                    l_WaitCount++;
                } while (l_WaitCount < 500);

                IntPtr l_LiquidToolWindow = Program.FindWindow(null, "Alririo Liquid Tool");
                if ((int)l_LiquidToolWindow > 0)
                {
                    // The window is hidden first, so it disappears at once even if it takes time
                    // to handle the close request.
                    ShowWindow(l_LiquidToolWindow, 0);
                    SendMessage((int)l_LiquidToolWindow, WM_SYSCOMMAND, SC_CLOSE, 0);
                }
                string l_Msg = string.Empty;
                // If Msg.txt is missing, the reader throws, the catch block reports it, and no
                // tool is started.
                using (StreamReader l_StreamReader = new StreamReader(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Call_Download_Tool\Msg.txt"))
                {
                    l_Msg = l_StreamReader.ReadToEnd();
                }
                // ServiceNotification lets the box appear without an owner window, which suits the
                // hidden console. The call blocks until the box is dismissed.
                DialogResult l_DialogResult = MessageBox.Show(l_Msg, "Alririo Inc.",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Exclamation,
                      MessageBoxDefaultButton.Button1,
                      MessageBoxOptions.ServiceNotification);
                if (l_DialogResult.Equals(DialogResult.OK))
                {
                    // The flag stays false when the file is absent or no line sets the key to
                    // POSITIVE or NEGATIVE.
                    Boolean l_Backup_ON_OFF = false;
                    if (File.Exists(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"USB Download Tool\RestartProgram\RestartProgramInfo.rpi"))
                    {
                        using (StreamReader l_StreamReader = new StreamReader(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"USB Download Tool\RestartProgram\RestartProgramInfo.rpi"))
                        {
                            string l_line = string.Empty;
                            while (!l_StreamReader.EndOfStream)
                            {
                                l_line = l_StreamReader.ReadLine();
                                if (l_line.IndexOf("Backup_State") >= 0)
                                {
                                    // Example: "Backup_State = Positive" loses the key and "=",
                                    // trims to "Positive", and matches POSITIVE
                                    // case-insensitively. Any other value keeps the scan going on
                                    // later lines.
                                    l_line = l_line.Replace("Backup_State", "");
                                    l_line = l_line.Replace("=", "");
                                    l_line = l_line.Trim();
                                    if ("POSITIVE" == l_line.ToUpper())
                                    {
                                        l_Backup_ON_OFF = true;
                                        break;
                                    }
                                    else if ("NEGATIVE" == l_line.ToUpper())
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Each branch starts its program only if the executable exists. Otherwise Main
                    // returns quietly.
                    if (!l_Backup_ON_OFF)
                    {
                        if (File.Exists(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"USB Download Tool\ALRIRIO Download Tool [Single].exe"))
                        {
                            // FileName is a bare name, and WorkingDirectory points to the folder
                            // that holds it.
                            l_Process.StartInfo.FileName = "ALRIRIO Download Tool [Single].exe";
                            l_Process.StartInfo.WorkingDirectory = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"USB Download Tool";
                            l_Process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                            l_Process.Start();
                        }
                    }
                    else if (File.Exists(System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"USB Download Tool\RestartProgram\ReStart.exe"))
                    {
                        l_Process.StartInfo.FileName = "ReStart.exe";
                        l_Process.StartInfo.WorkingDirectory = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"USB Download Tool\RestartProgram";
                        l_Process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                        l_Process.Start();
                    }
                }
            }
            catch (Exception l_Exception)
            {
                // This reports any failure above, such as an unreadable file or a failed start, in
                // a plain message box.
                MessageBox.Show(l_Exception.Message);
            }
        }
    }
}
