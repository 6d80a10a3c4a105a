/*
 * Sets up a log file in the program's folder, then runs the main form only when no other copy
 * holds the named mutex. A second copy shows a notice and exits. The log is flushed on both paths.
 */
using Serilog;

namespace MatInstaller;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(Path.Combine(AppContext.BaseDirectory, "MatInstaller.log"))
            .CreateLogger();

        // 单实例运行
        using var mutex = new Mutex(true, "MatInstaller.SingleInstance", out var isFirstInstance);
        // The mutex stays owned until Main returns, so any start made while the form is open sees
        // isFirstInstance as false.
        if (!isFirstInstance)
        {
            MessageBox.Show(Localization.AlreadyRunning, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            Log.CloseAndFlush();
            return;
        }

        try
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
        finally
        {
            Log.CloseAndFlush();
        }
    }
}
