/*
 * Holds the installer's shared constants: repair-server URLs that a -local command-line flag
 * switches, download tuning for the Downloader library, temp naming, retry limits and disk-size
 * thresholds.
 */
using System;
using System.Linq;
using Downloader;

namespace MatInstaller;

public static class Config
{
    // RepairEntry相关配置
    private const string RepairEntryXmlUrl = "http://cdn.game.example/repair/RepairEntry/RepairEntry.xml";
    private const string RepairEntryDirUrl = "http://cdn.game.example/repair/RepairEntry/MatOnline/";

    private const string RepairEntryXmlUrlLocal =
        "https://storage.example/mat/MatInstall/RepairEntry/RepairEntry.xml";

    private const string RepairEntryDirUrlLocal =
        "https://storage.example/mat/MatInstall/RepairEntry/MatOnline/";


    // 注册表
    public const string RegPath = @"SOFTWARE\MatInstaller";
    public const string UrlReferer = "https://www.maker.example";

    public static string GetRepairEntryXmlUrl()
    {
        // Contains compares each argument exactly and case-sensitively, so only the literal -local
        // selects the alternate host.
        return Environment.GetCommandLineArgs().Contains("-local")
            ? RepairEntryXmlUrlLocal
            : RepairEntryXmlUrl;
    }

    public static string GetRepairEntryDirUrl()
    {
        return Environment.GetCommandLineArgs().Contains("-local")
            ? RepairEntryDirUrlLocal
            : RepairEntryDirUrl;
    }

    public static string GetRepairExeUrl()
    {
        // The repair executable is a path under the repair directory URL, so it follows the same
        // -local switch.
        return GetRepairEntryDirUrl() + "MATRepair.exe/MATRepair.exe.raw";
    }

    public const string DownloadTempFileExt = ".matipending";
    /// <summary>
    /// This is the same text as the extension, and FileInfo uses it both ways: as the temp folder
    /// under the install dir and as the suffix of compressed downloads inside that folder.
    /// </summary>
    public const string DownloadTempDir = ".matipending";
    public const int DownloadServiceCount = 10;

    public const string SavedStateFileName = "MatInstallerState.json";
    public const int MaxRetryCount = 10;

    /// <summary>
    /// One instance is shared by every download. Each file is split into 10 chunks of at least 10
    /// MiB, two files download at once, and the library retries up to 5 times on failure,
    /// separately from MaxRetryCount.
    /// </summary>
    public static readonly DownloadConfiguration DownloadOpt = new()
    {
        ChunkCount = DownloadServiceCount, // 文件分成10块下载
        ParallelDownload = true, // 是否并行下载文件
        MaxTryAgainOnFailure = 5, // 失败重试5次
        ParallelCount = 2, // 同时下载2个文件
        ReserveStorageSpaceBeforeStartingDownload = true, // 预先分配远程文件大小的空间
        MinimumChunkSize = 1024 * 1024 * 10, // 10MB
        RequestConfiguration =
        {
        Referer = UrlReferer,
        },
    };

    // 自动选择磁盘阈值
    public const long AutoSelectDiskSizeLimit = 1024L * 1024L * 1024L * 30L;

    // 硬盘暂存空间需求大小
    public const long DiskTempSizeRequest = 1024L * 1024L * 1024L * 5L;

    public const string InstallDirKeyName = "InstallDir";
    public const string UserIdKeyName = "UserId";
}
