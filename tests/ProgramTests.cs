/*
 * Tests two programs by copying each one's build output into a fresh temporary install folder and
 * launching it through `stubs/run` with a chosen `WINVER`. While it runs, they press Return on its
 * message boxes through `xdotool` on the X display. Afterwards they check the lines it printed and
 * the files it wrote. `Layout` builds the folder, `Run` drives the program to its end, and
 * `Xdotool` runs one command and returns its trimmed output.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using Xunit;

// All tests share one X display and find windows by their titles.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProgramTests
{
    static readonly string Root = FindRoot(AppContext.BaseDirectory);
    static readonly string DriverInstall = Path.Combine(Root, "driverinstall/bin/Debug/net48");
    static readonly string CallTool = Path.Combine(Root, "CallAlririoLiquidDownloadTool/bin/Debug/net48");
    const string Box = "Alririo Inc.";

    /// <summary>
    /// Recurses upward until a folder holds the solution file; the trim matters because
    /// `GetDirectoryName("a/b/")` gives "a/b" and the walk would never move up.
    /// </summary>
    static string FindRoot(string dir) =>
        File.Exists(Path.Combine(dir, "AlririoLiquid.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));

    // A fresh install folder: the build output in `program`, and the given folders and files beside it.
    static string Layout(string build, string program, params string[] paths)
    {
        string dir = Directory.CreateTempSubdirectory("alririo").FullName;
        foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            // With `program` as "" the files land directly in `dir`.
            string target = Path.Combine(dir, program, Path.GetRelativePath(build, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        foreach (string path in paths)
        {
            // A path ending in "/" has an empty file name, so "XP/x64/" makes only folders, while
            // "USB Download Tool/x.exe" also gets an empty file.
            Directory.CreateDirectory(Path.Combine(dir, Path.GetDirectoryName(path)));
            if (Path.GetFileName(path) != "")
                File.WriteAllText(Path.Combine(dir, path), "");
        }
        return dir;
    }

    static string Xdotool(string args)
    {
        using Process xdotool = Process.Start(new ProcessStartInfo("xdotool", args) { RedirectStandardOutput = true });
        // Reading to the end before `WaitForExit` keeps a full output pipe from stalling the
        // child.
        string output = xdotool.StandardOutput.ReadToEnd().Trim();
        xdotool.WaitForExit();
        return output;
    }

    // Runs the program as the README starts it, presses Return on each window named `box` until it ends,
    // calling onBox when the first shows; gives what it printed and whether a box showed.
    static (string Output, bool BoxShown) Run(string exe, string winver, string box = Box, Action onBox = null)
    {
        // Quoting keeps the exe path one argument even when it contains spaces.
        var start = new ProcessStartInfo(Path.Combine(Root, "stubs/run"), $"\"{exe}\"") { RedirectStandardOutput = true };
        start.Environment["WINVER"] = winver;
        using Process program = Process.Start(start);
        // Read asynchronously so the pipe drains while the loop below polls for windows.
        var output = program.StandardOutput.ReadToEndAsync();
        bool shown = false;
        var deadline = DateTime.Now.AddSeconds(60);
        try
        {
            // Checks every 500 ms; each pass presses Return on at most one matching window, the
            // first listed.
            while (!program.WaitForExit(500))
            {
                Assert.True(DateTime.Now < deadline, "the program did not end");
                // No match gives empty output, so the first line is "".
                string id = Xdotool($"search --onlyvisible --name \"{box}\"").Split('\n')[0];
                if (id == "")
                    continue;
                // `onBox` runs once, before the first Return is sent.
                if (!shown)
                    onBox?.Invoke();
                shown = true;
                Xdotool($"key --window {id} Return");
            }
        }
        finally
        {
            // Kills the whole process tree even after a failed assertion, so leftover windows
            // cannot match the next test's search.
            program.Kill(true);
        }
        // `Result` waits for the output stream to close.
        return (output.Result, shown);
    }

    [Theory]
    [InlineData("5.1.2600", "XP")]
    [InlineData("6.0.6002", "Vista")]
    [InlineData("6.1.7601", "Windows7")]
    public void DriverInstallRunsDPInstForTheWindowsVersion(string winver, string folder)
    {
        string dir = Layout(DriverInstall, "Installer", "XP/x64/", "Vista/x64/", "Windows7/x64/");

        var (output, shown) = Run(Path.Combine(dir, "Installer/driverinstall.exe"), winver);

        Assert.False(shown);
        // For example, "6.0.6002" expects `DPInst.exe` to run in the Vista/x64 folder.
        Assert.Equal($"DPInst.exe ran in {dir}/{folder}/x64\n", output);
        // The program records the chosen folder relative to Installer, with backslashes.
        Assert.Equal($"..\\{folder}\\x64\n", File.ReadAllText(Path.Combine(dir, "Installer/Driver.txt")));
    }

    [Fact]
    public void DriverInstallRefusesOtherWindows()
    {
        string dir = Layout(DriverInstall, "Installer", "XP/x64/", "Vista/x64/", "Windows7/x64/");

        // A version outside the three above should show the box and run nothing.
        var (output, shown) = Run(Path.Combine(dir, "Installer/driverinstall.exe"), "10.0.19045");

        Assert.True(shown);
        Assert.Equal("", output);
        Assert.False(File.Exists(Path.Combine(dir, "Installer/Driver.txt")));
    }

    [Fact]
    public void WrongVersionMessageIsChineseForTaiwanElseEnglish()
    {
        // Loads the built assembly so the private static method can be called without showing a
        // window.
        var message = Assembly.LoadFrom(Path.Combine(DriverInstall, "driverinstall.exe")).GetType("talnovo.Program")
            .GetMethod("Show_Locale_Message", BindingFlags.NonPublic | BindingFlags.Static);
        // The culture is process-wide here, so it is restored in `finally`.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("zh-TW");
            Assert.StartsWith("本驅動程式", (string)message.Invoke(null, new object[] { "WrongVersionMessage" }));
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Assert.StartsWith("This driver", (string)message.Invoke(null, new object[] { "WrongVersionMessage" }));
            // A culture other than zh-TW gets the English text.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            Assert.StartsWith("This driver", (string)message.Invoke(null, new object[] { "WrongVersionMessage" }));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void CallToolClosesLiquidToolThenStartsDownloadTool()
    {
        string dir = Layout(CallTool, "", "USB Download Tool/ALRIRIO Download Tool [Single].exe");
        using Process liquidTool = Process.Start("xmessage", "-title \"Alririo Liquid Tool\" running");
        Xdotool("search --sync --name \"Alririo Liquid Tool\"");

        var (output, shown) = Run(Path.Combine(dir, "CallAlririoLiquidDownloadTool.exe"), "6.1.7601",
            onBox: () => Assert.True(liquidTool.WaitForExit(1000), "the Liquid Tool window is still open"));

        Assert.True(shown);
        Assert.Equal($"ALRIRIO Download Tool [Single].exe ran in {dir}/USB Download Tool\n", output);
    }

    [Theory]
    [InlineData("Backup_State = Positive", "ReStart.exe ran in {0}/USB Download Tool/RestartProgram\n")]
    [InlineData("Backup_State=NEGATIVE", "ALRIRIO Download Tool [Single].exe ran in {0}/USB Download Tool\n")]
    public void CallToolStartsReStartWhenBackupStateIsPositive(string state, string expected)
    {
        string dir = Layout(CallTool, "", "USB Download Tool/ALRIRIO Download Tool [Single].exe", "USB Download Tool/RestartProgram/ReStart.exe");
        // The two cases differ in spacing and letter case around the key and value.
        File.WriteAllText(Path.Combine(dir, "USB Download Tool/RestartProgram/RestartProgramInfo.rpi"), $"[Restart]\n{state}\n");

        var (output, _) = Run(Path.Combine(dir, "CallAlririoLiquidDownloadTool.exe"), "6.1.7601");

        Assert.Equal(string.Format(expected, dir), output);
    }

    [Fact]
    public void CallToolWithoutMsgShowsErrorAndStartsNothing()
    {
        string dir = Layout(CallTool, "", "USB Download Tool/ALRIRIO Download Tool [Single].exe");
        // `Msg.txt` comes from the build output, so it is removed after copying.
        File.Delete(Path.Combine(dir, "Call_Download_Tool/Msg.txt"));

        // The error box has no caption: its OK button is what is found.
        var (output, shown) = Run(Path.Combine(dir, "CallAlririoLiquidDownloadTool.exe"), "6.1.7601", "^OK$",
            () => Assert.Equal("", Xdotool($"search --name \"{Box}\"")));

        Assert.True(shown);
        Assert.Equal("", output);
    }
}
