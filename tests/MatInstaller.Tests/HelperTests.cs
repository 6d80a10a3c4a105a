/*
 * Unit tests for the small helpers. Each test touches real machine state and removes it
 * afterwards: a channel file beside the test assembly, a uniquely named value under the
 * installer's registry key, a uniquely named desktop shortcut, and a temp file. The GUID in each
 * name keeps runs from meeting each other or real settings.
 */
using Microsoft.Win32;
using Xunit;

namespace MatInstaller.Tests;

public class HelperTests
{
    [Fact]
    public void ChannelConfig_FileBesideTheAssemblyReplacesTheDefaults_ABrokenOneGivesThem()
    {
        var channelDir = Path.Combine(AppContext.BaseDirectory, "channel");
        var channelFile = Path.Combine(channelDir, "channel-test.json");
        Directory.CreateDirectory(channelDir);
        try
        {
            File.WriteAllText(channelFile,
                "{\"homeUrl\":\"http://home.test/\",\"serviceUrl\":\"http://service.test/\",\"communityUrl\":\"http://community.test/\"}");
            // LoadFromEmbedded is expected to prefer the file in the channel folder. A file that
            // does not parse must give the defaults of a new ChannelConfig instead of throwing.
            var channel = ChannelConfig.LoadFromEmbedded();
            Assert.Equal(("http://home.test/", "http://service.test/", "http://community.test/"),
                (channel.HomeUrl, channel.ServiceUrl, channel.CommunityUrl));

            File.WriteAllText(channelFile, "{ broken");
            Assert.Equal(new ChannelConfig().HomeUrl, ChannelConfig.LoadFromEmbedded().HomeUrl);
        }
        finally
        {
            Directory.Delete(channelDir, true);
        }
    }

    [Fact]
    public void RegHelper_RemembersAValue_AndReadsAMissingOneAsEmpty()
    {
        var name = "Test" + Guid.NewGuid().ToString("N");
        try
        {
            // A freshly generated name proves the empty-string result for a value that was never
            // written.
            Assert.Equal(string.Empty, RegHelper.ReadConfigKey(name));
            RegHelper.SaveConfigKey(name, "/games/MATOnline");
            Assert.Equal("/games/MATOnline", RegHelper.ReadConfigKey(name));
        }
        finally
        {
            // The key is opened writable so the test value can be deleted. Passing false to
            // DeleteValue ignores a value that is already gone.
            using var key = Registry.CurrentUser.OpenSubKey(Config.RegPath, true);
            key?.DeleteValue(name, false);
        }
    }

    [Fact]
    public void ShortcutHelper_PutsAShortcutToTheGameOnTheDesktop()
    {
        var name = "MatInstaller test " + Guid.NewGuid().ToString("N");
        // The target need not exist, because the shortcut only records its path.
        var target = Path.Combine(Path.GetTempPath(), "MATOnline", Localization.GameBinExe);
        var shortcut = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), name + ".url");
        try
        {
            ShortcutHelper.CreateShortcut(target, name);

            var lines = File.ReadAllLines(shortcut);
            Assert.Equal("[InternetShortcut]", lines[0]);
            Assert.Contains("URL=" + new Uri(target).AbsoluteUri, lines);
        }
        finally
        {
            File.Delete(shortcut);
        }
    }

    [Fact]
    public async Task ZlibUncompressor_RejectsDataThatIsNotAZlibStream()
    {
        var source = Path.GetTempFileName();
        var target = source + ".out";
        // Plain text fails the header check: its first byte 'p' (0x70) has a low nibble of 0, not
        // 8.
        File.WriteAllText(source, "plain text, not compressed");
        try
        {
            await Assert.ThrowsAsync<InvalidDataException>(() => ZlibUncompressor.Uncompress(source, target));
        }
        finally
        {
            File.Delete(source);
            // Deleting a target that was never created is harmless, because File.Delete ignores a
            // missing file.
            File.Delete(target);
        }
    }
}
