/*
 * Keeps string settings as values of one per-user registry key named by Config.RegPath. Saving
 * creates the key when it is absent, and a value stored as another type reads as empty.
 */
using Microsoft.Win32;

namespace MatInstaller;

public static class RegHelper
{
    // 读取 HKEY_CURRENT_USER\SOFTWARE\MatInstaller 下的字符串值,不存在时返回空字符串
    public static string ReadConfigKey(string name)
    {
        using var key = Registry.CurrentUser.OpenSubKey(Config.RegPath);
        return key?.GetValue(name) as string ?? string.Empty;
    }

    public static void SaveConfigKey(string name, string value)
    {
        using var key = Registry.CurrentUser.CreateSubKey(Config.RegPath);
        key.SetValue(name, value);
    }
}
