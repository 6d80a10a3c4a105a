/*
 * Carries one game file through download and install. The constructor derives URLs and paths from
 * a manifest entry, and InitDownloadPackage picks a reachable URL. StartInstall then downloads the
 * compressed copy into a temp folder, inflates it, checks its MD5 and moves it into place. Any
 * failure after the download restarts the whole sequence through RetryStartInstall, recursing
 * until the retry limit. Instances restored from saved JSON have no installer reference, so
 * SetGameFileInstaller must run before StartInstall, which reads the installer's cancellation
 * token and retry callback.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Downloader;
using Newtonsoft.Json;
using Serilog;

namespace MatInstaller;

public class FileInfo
{
    public string? RawName { get; set; } // mod/assets/resource/model/role/boy.113224w.irf
    public string? FileName { get; set; } // boy.113224w.irf
    public string? DownloadPath { get; set; }
    public string? UncompressPath { get; set; }
    public string? InstallPath { get; set; }
    public string? UniqueName { get; set; } // boy.113224w.irf.d927b30d26e3953dd3b395c158d0732d
    public long CompressSize { get; set; } // 压缩后的文件大小
    public long Size { get; set; } // 未压缩前的文件大小
    public string? Md5 { get; set; } // md5校验码
    public string? Url1 { get; set; } // 主下载地址
    public string? Url2 { get; set; } // 备用下载地址
    public DownloadPackage? Package { get; set; }

    public bool IsDownLoaded { get; set; }
    public bool IsInstalled { get; set; }

    public bool AnErrorEncountered { get; set; }

    private GameFileInstaller? _gameFileInstaller;

    public void SetGameFileInstaller(GameFileInstaller gameFileInstaller)
    {
        // The reference can only be filled once, and a constructed instance already has one, so
        // calling this on it throws.
        if (_gameFileInstaller != null) throw new Exception("GameFileInstaller is not null");
        _gameFileInstaller = gameFileInstaller;
    }

    public FileInfo(string name, long compressSize, long size, string md5, string installDir,
        GameFileInstaller gameFileInstaller)
    {
        RawName = name;
        FileName = Path.GetFileName(RawName);
        UniqueName = FileName + "." + md5;
        // Example: name mod/a/b.irf with md5 abc gives Url1 = dir URL + mod/a/b.irf/b.irf.abc and
        // Url2 = dir URL + mod/a/b.irf/b.irf?key= plus a random int; backslashes in the name
        // become slashes.
        Url1 = (Config.GetRepairEntryDirUrl() + RawName + "/" + UniqueName).Replace('\\', '/');
        Url2 = (Config.GetRepairEntryDirUrl() + RawName + "/" + FileName + $"?key={Guid.NewGuid().GetHashCode()}")
            .Replace('\\', '/');
        CompressSize = compressSize;
        Size = size;
        Md5 = md5;
        // Example: with installDir D:\Game, the download lands at
        // D:\Game\.matipending\mod/a/b.irf.matipending, is inflated beside it without the suffix,
        // and is then moved to D:\Game\mod/a/b.irf.
        UncompressPath = Path.Join(installDir, Config.DownloadTempDir, RawName);
        DownloadPath = UncompressPath + Config.DownloadTempFileExt;
        InstallPath = Path.Join(installDir, RawName);
        // Throws for names that climb out of the target folders, such as ../x.dll, before any file
        // is touched.
        EnsureInsideDir(Path.Join(installDir, Config.DownloadTempDir), UncompressPath, RawName);
        EnsureInsideDir(installDir, InstallPath, RawName);
        _gameFileInstaller = gameFileInstaller; // 保存下下载安装器引用
    }

    // 从保存的状态读取时使用,属性由 Json 直接赋值
    [JsonConstructor]
    private FileInfo()
    {
    }

    // 校验文件路径位于目标文件夹内
    private static void EnsureInsideDir(string baseDir, string path, string name)
    {
        var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
        // The trailing separator stops a sibling such as D:\Game2 from passing as inside D:\Game;
        // the comparison ignores case.
        root = Path.TrimEndingDirectorySeparator(root) + Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
        if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            throw new Exception("File path is outside of install dir:" + name);
    }

    // 初始化下载包
    public async Task InitDownloadPackage(string installDir)
    {
        if (Package != null) throw new Exception("Package is not null");

        // Url1 is used only if a HEAD request to it succeeds; Url2 is taken without being checked.
        var url = await CheckUrlExists(Url1!) ? Url1 : Url2; // 优先使用url1
        Package = new DownloadPackage
        {
            Urls = new[] { url },
            FileName = DownloadPath
        };
    }

    private async Task RetryStartInstall(DownloadService downloader, int retryCount)
    {
        // retryCount starts at 0 and this check passes through 10, so a file gets up to 12
        // attempts before it is marked as failed.
        if (retryCount <= Config.MaxRetryCount)
        {
            AnErrorEncountered = false;
            _gameFileInstaller!.OnRetryDownload(this);

            // 重置Package
            Package = new DownloadPackage
            {
                Urls = Package!.Urls,
                FileName = Package.FileName
            };

            // Runs again with a replacement package that carries only the URL list and target
            // file, so no status from the failed attempt carries over.
            await StartInstall(downloader, retryCount: retryCount + 1);
        }
        else
        {
            AnErrorEncountered = true;
            Log.Error("Max retry count {file} {retryCount}", RawName, retryCount);
        }
    }

    // 开始下载文件
    public async Task StartInstall(DownloadService downloader, int retryCount = 0)
    {
        // 目标文件夹校验
        var directoryName = Path.GetDirectoryName(DownloadPath);
        if (directoryName == null) throw new Exception("Save dir is null savePath:" + DownloadPath);

        // 如果目标文件已存在,先删除
        try
        {
            // Leftover partial files are removed so the download starts from zero; errors while
            // deleting are ignored.
            if (File.Exists(DownloadPath)) File.Delete(DownloadPath);
            if (File.Exists(Package!.FileName)) File.Delete(Package!.FileName);
        }
        catch (Exception)
        {
            // ignored
        }

        if (!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);

        // 开始下载
        await downloader.DownloadFileTaskAsync(Package!, cancellationToken: _gameFileInstaller!.CancellationTokenSource.Token).ConfigureAwait(false);

        IsDownLoaded = Package?.Status == DownloadStatus.Completed;
        // A stopped package means cancellation: the file stays not downloaded and is not retried.
        if (Package?.Status == DownloadStatus.Stop)
        {
            Log.Warning("Download cancel {file}", RawName);
            return;
        }

        if (!IsDownLoaded) // 下载失败,重新开始下载
        {
            Log.Warning("Download failed {file} {url}", RawName, Package!.Urls.FirstOrDefault());
            await RetryStartInstall(downloader, retryCount);
            return;
        }

        try
        {
            // An MD5 mismatch throws from StartUncompress and lands in this catch, so it triggers
            // a fresh download like any inflate error.
            await StartUncompress();
            File.Delete(DownloadPath!);
        }
        catch (Exception e)
        {
            // 解压失败,重新开始下载
            Log.Warning(e, "Uncompress failed {file} {retryCount}", RawName, retryCount);

            await RetryStartInstall(downloader, retryCount);
            return;
        }

        try
        {
            // Removing an existing target first lets File.Move replace an older copy.
            if (File.Exists(InstallPath)) File.Delete(InstallPath);
            File.Move(UncompressPath!, InstallPath!);
        }
        catch (Exception e)
        {
            // 保存失败,重新开始下载
            Log.Error(e, "Install failed {file}", RawName);

            await RetryStartInstall(downloader, retryCount);
            return;
        }

        IsInstalled = true;
        AnErrorEncountered = false;
        Log.Verbose("Install file {file}", RawName);
    }

    // 解压文件
    private async Task StartUncompress()
    {
        // 目标文件夹校验
        var directoryName = Path.GetDirectoryName(InstallPath);
        if (directoryName == null) throw new Exception("Save dir is null savePath:" + InstallPath);

        // 如果目标文件夹不存在,创建
        if (!Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);
        if (File.Exists(UncompressPath)) File.Delete(UncompressPath); // 如果目标文件已存在,先删除

        // Hands the download to ZlibUncompressor, which writes to UncompressPath. The install
        // folder created above gives the later move in StartInstall its destination.
        await ZlibUncompressor.Uncompress(DownloadPath!, UncompressPath!);

        // 校验解压后文件的md5 (附加文件没有md5),不一致时按解压失败处理
        if (!string.IsNullOrEmpty(Md5))
        {
            using var md5 = MD5.Create();
            using var stream = File.OpenRead(UncompressPath!);
            // The hash is rendered as uppercase hex without dashes and compared ignoring case; an
            // empty Md5 skips the check.
            var hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            if (!hash.Equals(Md5, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Md5 mismatch " + RawName + " " + hash);
        }

        Log.Verbose("Uncompress complete {file}", UncompressPath);
    }

    // 检查指定url是否存在
    private static async Task<bool> CheckUrlExists(string url)
    {
        try
        {
            // Any transport error or non-success status counts as missing, which sends
            // InitDownloadPackage to Url2.
            using var client = new HttpClient();
            client.DefaultRequestHeaders.Referrer = new Uri(Config.UrlReferer);
            var request = new HttpRequestMessage(HttpMethod.Head, url);
            var response = await client.SendAsync(request);
            return response.IsSuccessStatusCode;
        }
        catch
        {
            return false;
        }
    }
}
