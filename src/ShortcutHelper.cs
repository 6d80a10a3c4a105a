/*
 * Puts a .url shortcut on the current user's desktop that points at a file by its file URI and
 * takes its icon from that same file. Any failure is logged as a warning and does not reach the
 * caller.
 */
using Serilog;

namespace MatInstaller;

public static class ShortcutHelper
{
    // 在桌面创建快捷方式 (Internet Shortcut 格式,无需 COM)
    public static void CreateShortcut(string targetPath, string name)
    {
        try
        {
            var desktopDir = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Creating the desktop folder when it is missing keeps the write below from failing
            // for that reason alone.
            Directory.CreateDirectory(desktopDir);

            var shortcutPath = Path.Combine(desktopDir, name + ".url");
            File.WriteAllLines(shortcutPath,
            [
                "[InternetShortcut]",
                "URL=" + new Uri(Path.GetFullPath(targetPath)).AbsoluteUri,
                "WorkingDirectory=" + Path.GetDirectoryName(Path.GetFullPath(targetPath)),
                "IconIndex=0",
                "IconFile=" + Path.GetFullPath(targetPath)
            ]);
            Log.Information("Create shortcut {path} -> {target}", shortcutPath, targetPath);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Create shortcut failed {name} {target}", name, targetPath);
        }
    }
}
