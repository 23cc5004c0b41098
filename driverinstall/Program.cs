/*
 * Installs a driver package chosen by Windows version and bitness: Main hides its own console
 * window, maps the OS major/minor version and 32/64-bit mode to a relative package folder, and
 * hands that folder to install_driver. install_driver runs DPInst.exe in that folder, waits for it
 * to finish, then records the folder name in Driver.txt. Unsupported major versions get a
 * localized message from Show_Locale_Message instead.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Threading;
using System.Globalization;

namespace talnovo
{
    class Program
    {

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public enum CPUMode { x32, x64, Unknown = -1 };
        /// <summary>
        /// Only ever yields x64 or x32, based on whether the operating system is 64-bit; Unknown is
        /// never returned.
        /// </summary>
        public static CPUMode PCCPUMode
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                    return CPUMode.x64;
                else
                    return CPUMode.x32;
            }
        }

     
        static void Main(string[] args)
        {
            try
            {
                // The title is set first so that FindWindow below can locate this console window
                // by that exact title.
                Console.Title = "Alririo Liquid driver install";

                IntPtr hWnd = FindWindow(null, "Alririo Liquid driver install");
                if (hWnd != IntPtr.Zero)
                {
                    // 0 is the hide command, so the console disappears while the installer runs.
                    ShowWindow(hWnd, 0); //hide the window                  
                }                           
                //Please refer to 
                //http://msdn.microsoft.com/en-us/library/system.environment.osversion.aspx
                OperatingSystem OSInfo = Environment.OSVersion;
                //OSInfo.Version.Major  is major
                //OSInfo.Version.Minor  is minor
                switch (OSInfo.Version.Major)
                {
                    case 5://winxp
                        // Compares the enum's name, so this is true exactly when PCCPUMode is
                        // CPUMode.x64.
                        if (PCCPUMode.ToString() == "x64")
                        {
                            install_driver("..\\XP\\x64");
                        }
                        else//32
                        {                            
                            // Turns a string such as "Service Pack 3" into 3. A string with no
                            // number in it makes int.Parse throw, and Main's catch shows the
                            // exception message.
                            int ServicePack = int.Parse(OSInfo.ServicePack.Replace("Service Pack", "").Trim());
                            if (ServicePack < 2)
                            {
                                return;
                            }
                                                     
                            install_driver("..\\XP\\x86");                            
                        }
                        break;
                    // Only minor versions 0 and 1 install anything here; any other minor version
                    // leaves the switch without installing or showing a message.
                    case 6:                        
                            if (OSInfo.Version.Minor == 0)//vista
                            {                                
                                if (PCCPUMode.ToString() == "x64")
                                {
                                    install_driver("..\\Vista\\x64");
                                }
                                else//32
                                {
                                    install_driver("..\\Vista\\x86");
                                }
                            }
                            else if (OSInfo.Version.Minor == 1)//Windows7
                            {                                
                                if (PCCPUMode.ToString() == "x64")
                                {                                    
                                    install_driver("..\\Windows7\\x64");                                    
                                }
                                else//32
                                {                                  
                                    install_driver("..\\Windows7\\x86");
                                }
                            }
                        break;
                        // Any major version other than 5 or 6 reaches this branch.
                        default:
                        MessageBox.Show(Show_Locale_Message("WrongVersionMessage"), "Alririo Inc.", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification);
                        break;                    
                }



            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }                   
        }

        /// <summary>
        /// WorkingDir is a relative path such as "..\\Vista\\x86", appended to the application base
        /// directory. Failures are caught and shown here, so they never reach Main's catch.
        /// </summary>
        static void install_driver(string WorkingDir)
        {
            try
            {
                Process process = new Process();
                process.StartInfo.FileName = "DPInst.exe";
                // DPInst.exe is named without a folder and is started with this working directory.
                process.StartInfo.WorkingDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + WorkingDir;

                process.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                process.Start();
                // Blocks until DPInst.exe exits, so Driver.txt is written only after the install
                // has finished.
                process.WaitForExit();
                process.Close();

                // Opening the StreamWriter this way replaces any earlier Driver.txt, so the file
                // holds only the latest folder.
                using (StreamWriter sw = new StreamWriter(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Driver.txt"))
                {
                    sw.WriteLine(WorkingDir);                    
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
        }

        /// <summary>
        /// Looks KeyWord up in the embedded LiquidStr resources, using zh-TW on Traditional Chinese
        /// (Taiwan) systems and en-US otherwise.
        /// </summary>
        static string Show_Locale_Message(string KeyWord)
        {
            ResourceManager rm = new ResourceManager("talnovo.LiquidStr", Assembly.GetExecutingAssembly());

            // Every culture except zh-TW falls back to en-US. The thread's CurrentCulture keeps
            // this setting after the method returns.
            switch (CultureInfo.CurrentCulture.Name)
            {
                case "zh-TW":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
                    break;
                case "en-US":
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    break;
                default:
                    Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                    break;
            }                                    

            return rm.GetString(KeyWord, Thread.CurrentThread.CurrentCulture);
        }

    }
}
