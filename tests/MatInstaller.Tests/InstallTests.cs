/*
 * Integration tests that run GameFileInstaller end to end against CdnServer, which serves a folder
 * of game files written under a per-test temp directory. The constructor builds each test's game
 * folder. Dispose stops the servers and deletes everything. Every server binds port 80, so
 * parallel test runs are turned off for the assembly. The cases cover a full install, a missing or
 * corrupt file landing in the failed list, a failing file list, pause and resume, exit and
 * continue from the saved state, the free-space check, and which folders count as usable.
 */
using System.Net;
using System.Net.Http;
using Cdn;
using MatInstaller;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MatInstaller.Tests;

// Drives GameFileInstaller as MainForm does, against the CDN stand-in serving a folder the test writes.
public sealed class InstallTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own GUID-named folder holding game, which the CDN serves, and
    /// install, where the installer writes.
    /// </summary>
    private readonly string _work = Path.Combine(Path.GetTempPath(), "MatInstaller.Tests", Guid.NewGuid().ToString("N"));
    private readonly List<CdnServer> _servers = [];

    public InstallTests()
    {
        // ParseFileList always adds MATRepair.exe and the two vcredist files, so the game holds them.
        foreach (var name in new[] { "MatOnline.exe", "MATRepair.exe", "vcredist_x862022.exe", "vcredist_x862008.exe" })
        {
            // Each file's text differs, so a file written to the wrong path fails the byte
            // comparison.
            Write(name, name + " stand-in");
        }

        Write("data/version.txt", "version=1.0.0");
        // Numbers 0 to 19999 on separate lines make 108,889 bytes, a larger file whose trip
        // through compression and inflation is checked byte for byte.
        Write("data/maps/level1.txt", string.Join("\n", Enumerable.Range(0, 20000)));
    }

    private string GameDir => Path.Combine(_work, "game");
    private string InstallDir => Path.Combine(_work, "install");
    /// <summary>
    /// The tests expect this folder under the install folder to hold the saved state, and to be
    /// gone once an install finishes.
    /// </summary>
    private string PendingDir => Path.Combine(InstallDir, Config.DownloadTempDir);
    private string StatePath => Path.Combine(PendingDir, Config.SavedStateFileName);
    private string MarkerPath => Path.Combine(InstallDir, Localization.TipFileName);

    private void Write(string relativePath, string text)
    {
        var path = Path.Combine(GameDir, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>
    /// Servers are kept so Dispose can stop them and free port 80 for the next test.
    /// </summary>
    private CdnServer StartCdn()
    {
        var server = new CdnServer(GameDir);
        server.Start();
        _servers.Add(server);
        return server;
    }

    private void AssertInstalled(params string[] relativePaths)
    {
        foreach (var relativePath in relativePaths)
        {
            // Comparing with the game folder's bytes shows the file was downloaded, inflated and
            // put at the same relative path.
            Assert.Equal(File.ReadAllBytes(Path.Combine(GameDir, relativePath)),
                File.ReadAllBytes(Path.Combine(InstallDir, relativePath)));
        }
    }

    public void Dispose()
    {
        _servers.ForEach(s => s.Dispose());
        Directory.Delete(_work, true);
    }

    [Fact]
    public async Task Install_PutsEveryFileInflatedAtItsPath_AndCleansUp()
    {
        StartCdn();
        var installer = new GameFileInstaller();

        // Initializer reads the file list and saves the state, and StartInstall then downloads.
        // Every test here calls them in that order.
        await installer.Initializer(InstallDir);
        await installer.StartInstall();

        AssertInstalled("MatOnline.exe", "MATRepair.exe", "vcredist_x862022.exe", "vcredist_x862008.exe",
            "data/version.txt", "data/maps/level1.txt");
        Assert.False(Directory.Exists(PendingDir));
        Assert.False(File.Exists(MarkerPath));
        Assert.Empty(installer.GetFailedFiles());
    }

    [Fact]
    public async Task FileThatCannotBeDownloaded_EndsInFailedFiles_WhileTheOthersInstall()
    {
        StartCdn();
        var installer = new GameFileInstaller();
        await installer.Initializer(InstallDir);
        // Deleting the file after Initializer leaves it in the list, while the CDN now answers 404
        // for it.
        File.Delete(Path.Combine(GameDir, "data/version.txt"));

        await installer.StartInstall();

        Assert.Equal(["data/version.txt"], installer.GetFailedFiles());
        Assert.False(File.Exists(Path.Combine(InstallDir, "data/version.txt")));
        AssertInstalled("MatOnline.exe", "data/maps/level1.txt");
    }

    [Fact]
    public async Task FileThatDoesNotMatchItsListedMd5_EndsInFailedFiles_AndIsNotInstalled()
    {
        StartCdn();
        await new GameFileInstaller().Initializer(InstallDir);
        var state = JArray.Parse(File.ReadAllText(StatePath));
        // The first Initializer saved this md5. The second Initializer takes its list from the
        // saved state, so the downloaded bytes no longer match.
        state.Single(f => (string?)f["rawName"] == "data/version.txt")["md5"] = "0123456789abcdef0123456789abcdef";
        File.WriteAllText(StatePath, state.ToString());

        var installer = new GameFileInstaller();
        await installer.Initializer(InstallDir);
        await installer.StartInstall();

        Assert.Equal(["data/version.txt"], installer.GetFailedFiles());
        Assert.False(File.Exists(Path.Combine(InstallDir, "data/version.txt")));
        AssertInstalled("data/maps/level1.txt");
    }

    [Fact]
    public async Task FileListAnsweredWithAFailureStatus_FailsTheInitializer()
    {
        using var cdn = new HttpListener();
        cdn.Prefixes.Add("http://*:80/");
        cdn.Start();
        // Answers the first request with 503 and serves nothing after it.
        _ = cdn.GetContextAsync().ContinueWith(t => { t.Result.Response.StatusCode = 503; t.Result.Response.Close(); });

        await Assert.ThrowsAsync<HttpRequestException>(() => new GameFileInstaller().Initializer(InstallDir));
    }

    [Fact]
    public async Task Pause_HoldsTheDownloadUntilResume()
    {
        StartCdn();
        var installer = new GameFileInstaller();
        await installer.Initializer(InstallDir);

        installer.Pause();
        var install = installer.StartInstall();
        // The install was paused before it started, so after the wait it must still be running
        // with no progress counted.
        await Task.Delay(1500);

        Assert.False(install.IsCompleted);
        Assert.Equal(0, installer.ProgressPercentage);

        installer.Resume();
        await install;
        AssertInstalled("data/maps/level1.txt");
    }

    [Fact]
    public async Task Exit_KeepsStateAndMarker_AndTheNextStartContinuesFromTheSavedList()
    {
        var cdn = StartCdn();
        var first = new GameFileInstaller();
        await first.Initializer(InstallDir);
        // Pausing first keeps the install from finishing before Exit is called.
        first.Pause();
        var install = first.StartInstall();
        await Task.Delay(500);

        // Exit is expected to end StartInstall without finishing, while keeping the saved state
        // and the marker file for the next run.
        first.Exit();
        await install;

        Assert.True(File.Exists(StatePath));
        Assert.True(File.Exists(MarkerPath));
        Assert.False(File.Exists(Path.Combine(InstallDir, "data/maps/level1.txt")));

        // The list comes from the saved state: the CDN is not running while the next start reads it.
        cdn.Dispose();
        var next = new GameFileInstaller();
        await next.Initializer(InstallDir);

        // The downloads need a new server, because the disposed one no longer listens.
        StartCdn();
        await next.StartInstall();
        AssertInstalled("MatOnline.exe", "data/version.txt", "data/maps/level1.txt");
        Assert.Empty(next.GetFailedFiles());
        Assert.False(File.Exists(MarkerPath));
    }

    [Fact]
    public async Task ContinueWhereEveryFileIsAlreadyInstalled_FinishesCleansUp_AndRemovesAStalePlatformIni()
    {
        // The test build embeds no platform.ini, so a stale one in UserData is removed.
        var platformIni = Path.Combine(InstallDir, "UserData", "platform.ini");
        Directory.CreateDirectory(Path.GetDirectoryName(platformIni)!);
        File.WriteAllText(platformIni, "[channel]");
        Directory.CreateDirectory(PendingDir);
        // The saved state's only entry is already installed and has an empty package, so nothing
        // is downloaded and the install goes straight to cleanup.
        File.WriteAllText(StatePath, "[{\"rawName\":\"MatOnline.exe\",\"isInstalled\":true,\"package\":{}}]");

        var installer = new GameFileInstaller();
        await installer.Initializer(InstallDir);
        await installer.StartInstall();

        Assert.False(File.Exists(platformIni));
        Assert.False(Directory.Exists(PendingDir));
        Assert.False(File.Exists(MarkerPath));
    }

    [Fact]
    public async Task SavedStateLargerThanTheFreeSpace_ThrowsNotEnoughFreeSpace()
    {
        // 2^50 bytes is far more than a test machine's free space.
        const long size = 1L << 50;
        Directory.CreateDirectory(PendingDir);
        File.WriteAllText(StatePath, $"[{{\"rawName\":\"huge.pak\",\"size\":{size},\"compressSize\":1,\"package\":{{}}}}]");

        var e = await Assert.ThrowsAsync<NotEnoughFreeSpaceException>(() => new GameFileInstaller().Initializer(InstallDir));

        // The request expected is the file size plus a fixed 5 GB of temporary room, in GB with
        // two decimals: (2^50 + 5·2^30) / 2^30 gives "1048581.00 GB".
        Assert.Equal($"{(size + (5L << 30)) / (double)(1L << 30):F2} GB", e.DiskSizeRequest);
        Assert.Equal("5.00 GB", e.DiskTempSizeRequest);
    }

    [Fact]
    public void IsAvailableDirectory_AcceptsMissingEmptyOrResumableFolders()
    {
        var installer = new GameFileInstaller();

        // A folder that does not exist yet is usable, and so is an empty one.
        Assert.True(installer.IsAvailableDirectory(InstallDir));
        Directory.CreateDirectory(InstallDir);
        Assert.True(installer.IsAvailableDirectory(InstallDir));
        File.WriteAllText(Path.Combine(InstallDir, "other.txt"), "not an install");
        Assert.False(installer.IsAvailableDirectory(InstallDir));
        // With the saved state file present, the same folder is expected to count as resumable
        // even though other.txt is still there.
        File.WriteAllText(StatePath, "[]");
        Assert.True(installer.IsAvailableDirectory(InstallDir));
    }
}
