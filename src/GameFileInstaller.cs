/*
 * Downloads and installs a list of game files into a chosen directory, and can resume from a JSON
 * state file kept in a temp folder there. Initializer loads the file list from that saved state,
 * or else from an XML list fetched over HTTP, then checks free disk space; Initializer must run
 * before StartInstall. StartInstall hands files to a fixed pool of DownloadService workers until
 * every file has been handed out or cancellation is requested. Download events update shared byte
 * counters through Interlocked, while a one-second timer computes speed, logs progress and saves
 * state every five seconds. After a run that is not cancelled, the state file and temp folder are
 * removed.
 */
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml;
using Downloader;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using File = System.IO.File;
using Timer = System.Threading.Timer;

#pragma warning disable SYSLIB0014

namespace MatInstaller;

public class GameFileInstaller
{
    /// <summary>
    /// SaveState and ReadState both use these settings, so written and read state stay in the same
    /// shape: camel-case names, with null values left out.
    /// </summary>
    private static readonly JsonSerializerSettings Settings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Formatting = Newtonsoft.Json.Formatting.Indented,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore,
        DateFormatHandling = DateFormatHandling.IsoDateFormat,
        StringEscapeHandling = StringEscapeHandling.EscapeNonAscii
    };

    private const int MillisecondsPerSecond = 1000;

    /// <summary>
    /// Total bytes received across all files, shared by worker threads. Download events raise it
    /// with Interlocked.Add, OnRetryDownload lowers it, and the two initializers set it directly
    /// before any download starts.
    /// </summary>
    private long _receivedBytesSize;
    /// <summary>
    /// Most recent per-second speed, written by CalculateSpeed on each timer tick.
    /// </summary>
    private double _averageBytesPerSecondSpeed;
    /// <summary>
    /// Bytes received since the last tick; CalculateSpeed swaps it back to zero each time.
    /// </summary>
    private long _receivedBytesSizePerSecond;

    /// <summary>
    /// Sum of compressed sizes; it stays zero until an initializer sets it, and ProgressPercentage
    /// returns 0 while it is zero to avoid dividing by it.
    /// </summary>
    private long TotalCompressSize { get; set; }

    /// <summary>
    /// For example, 512 bytes received of 2048 gives 25.0.
    /// </summary>
    public double ProgressPercentage => TotalCompressSize != 0
        ? Interlocked.Read(ref _receivedBytesSize) * 100.0 / TotalCompressSize
        : 0;

    /// <summary>
    /// Any value of 100 or more, including a counter that has passed the total, is shown as 99.99.
    /// </summary>
    private double FixedProgressPercentage => ProgressPercentage >= 100 ? 99.99 : ProgressPercentage;

    public string ProgressPercentageStr => $"{FixedProgressPercentage:F2}%";

    /// <summary>
    /// Same cap for bytes: with a total of 1000 and 1000 or more received, this reports 999. With a
    /// total of 0, the raw counter passes through.
    /// </summary>
    private long FixedReceivedBytesSize
    {
        get
        {
            if (_receivedBytesSize >= TotalCompressSize && TotalCompressSize > 0)
            {
                return TotalCompressSize - 1;
            }

            return _receivedBytesSize;
        }
    }

    public string ProgressStr => FormatSize(FixedReceivedBytesSize) + " / " + FormatSize(TotalCompressSize);

    public string AverageBytesPerSecondSpeedStr => FormatSize(_averageBytesPerSecondSpeed) + "/s";

    private string _installDir = string.Empty;

    /// <summary>
    /// Replaced wholesale by ReadState or InitializerByNet; its order is the order in which
    /// StartInstall hands files to workers.
    /// </summary>
    private List<FileInfo> _fileInfos = [];

    /// <summary>
    /// Turns on the per-worker log lines in PrintDownloadServiceState.
    /// </summary>
    private readonly bool _showDownloadServiceLog = Environment.GetCommandLineArgs().Contains("-log");

    /// <summary>
    /// StartInstall checks this only between hand-outs, and it is not passed to the downloads; Exit
    /// cancels the running downloads separately.
    /// </summary>
    public readonly CancellationTokenSource CancellationTokenSource = new();

    public GameFileInstaller()
    {
        // The timer is created stopped (Timeout.Infinite). StartInstall arms it to fire once
        // per second, and it is stopped again after all tasks end.
        _progressLoggerTimer = new Timer(OnOneSecondTick, this, Timeout.Infinite, Timeout.Infinite);

        // One DownloadService per worker, at most 10, leaving one processor free. On a single-core
        // machine there is still one.
        var maxDownThreadCount = Math.Max(1, Math.Min(Config.DownloadServiceCount, Environment.ProcessorCount - 1));
        Log.Information("Max down thread count {Count}", maxDownThreadCount);

        _downloaders = new DownloadService[maxDownThreadCount];

        for (var i = 0; i < maxDownThreadCount; i++)
        {
            // Every worker shares the same options and sends its events to this instance's
            // handlers, so progress from any worker lands in the same counters.
            _downloaders[i] = new DownloadService(Config.DownloadOpt);
            _downloaders[i].DownloadStarted += OnDownloadStarted;
            _downloaders[i].ChunkDownloadProgressChanged += OnChunkDownloadProgressChanged;
            _downloaders[i].DownloadProgressChanged += OnDownloadProgressChanged;
            _downloaders[i].DownloadFileCompleted += OnDownloadFileCompleted;
        }
    }

    /// <summary>
    /// Builds every file's download package, at most 50 at once, then turns saving on and writes
    /// the first state file. Until then _canSaveState is false, so an earlier SaveState call writes
    /// nothing.
    /// </summary>
    private async Task StartCreateDownloadPackages()
    {
        var startTime = DateTime.Now;
        Log.Information("Start create packages");

        var option = new ParallelOptions
        {
            MaxDegreeOfParallelism = 50
        };
        await Parallel.ForEachAsync(_fileInfos, option,
            async (fileInfo, _) => { await fileInfo.InitDownloadPackage(_installDir); });

        var timeSpan = DateTime.Now - startTime;
        Log.Information("Create packages down, took {Duration:F2} seconds", timeSpan.TotalSeconds);

        _canSaveState = true;
        SaveState();
    }

    /// <summary>
    /// Creates the temp folder if it is missing, even when the caller only checks whether the state
    /// file exists.
    /// </summary>
    private string GetSavedStatePath(string? installDir = null)
    {
        var installerTempDir = Path.Join(installDir ?? _installDir, Config.DownloadTempDir);
        if (!Directory.Exists(installerTempDir))
        {
            Directory.CreateDirectory(installerTempDir);
        }

        return Path.Join(installerTempDir, Config.SavedStateFileName);
    }

    /// <summary>
    /// Serializes the whole list under lock(this), which ReadState and DeleteState also take, so
    /// the timer, Pause and cleanup do not interleave. A failed write is only logged.
    /// </summary>
    private void SaveState()
    {
        if (!_canSaveState)
        {
            return;
        }

        lock (this)
        {
            try
            {
                var data = JsonConvert.SerializeObject(_fileInfos, Settings);
                File.WriteAllText(GetSavedStatePath(), data);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Save sate failed");
            }
        }
    }

    /// <summary>
    /// Throws when the file is missing or the JSON is invalid, and InitializerByLocal catches this.
    /// Each loaded entry is re-linked to this installer through SetGameFileInstaller.
    /// </summary>
    private void ReadState()
    {
        lock (this)
        {
            var txt = File.ReadAllText(GetSavedStatePath());
            var list = JsonConvert.DeserializeObject<List<FileInfo>>(txt, Settings);

            // A JSON document that is just null gives a null list and lands here.
            _fileInfos = list ?? throw new Exception("Deserialize file info failed");
            foreach (var fileInfo in list)
            {
                fileInfo.SetGameFileInstaller(this);
            }

            _canSaveState = true;
        }
    }

    /// <summary>
    /// Also turns saving off, so a later timer tick or Pause cannot write a new state file after
    /// cleanup.
    /// </summary>
    private void DeleteState()
    {
        lock (this)
        {
            if (File.Exists(GetSavedStatePath()))
            {
                File.Delete(GetSavedStatePath());
            }

            _canSaveState = false;
        }
    }

    private readonly Timer _progressLoggerTimer;

    /// <summary>
    /// The state object is the installer passed when the timer was built. Each tick computes speed
    /// first, then saves state, then logs per-worker detail.
    /// </summary>
    private static void OnOneSecondTick(object? state)
    {
        if (state is not GameFileInstaller installer)
        {
            return;
        }

        installer.CalculateSpeed();
        installer.AutoSaveState();
        installer.PrintDownloadServiceState();
    }

    /// <summary>
    /// Runs only with -log. It skips idle workers and those with a zero total size, which keeps the
    /// percentage from dividing by zero, and shows names relative to the install directory.
    /// </summary>
    private void PrintDownloadServiceState()
    {
        if (!_showDownloadServiceLog)
        {
            return;
        }

        foreach (var downloader in _downloaders)
        {
            var package = downloader.Package;
            if (package.Status != DownloadStatus.Running || package.TotalFileSize == 0)
            {
                continue;
            }

            Log.Information(
                "  {fileName} {rec}/{total} {trunk}/{trunks} {Progress:F2}%",
                package.FileName.Replace(_installDir, string.Empty),
                FormatSize(package.ReceivedBytesSize),
                FormatSize(package.TotalFileSize),
                package.Chunks?.Count(chunk => chunk.IsDownloadCompleted()) ?? 0,
                package.Chunks?.Length ?? 0,
                package.ReceivedBytesSize / (double)package.TotalFileSize * 100);
        }
    }

    /// <summary>
    /// Both values are in milliseconds from Environment.TickCount and start at 0.
    /// </summary>
    private int _lastSecondCheckpoint;
    private int _lastSaveStateTime;

    /// <summary>
    /// Saves at most once per 5000 ms. Subtracting int tick counts still gives the right gap after
    /// TickCount wraps.
    /// </summary>
    private void AutoSaveState()
    {
        var tickCount = Environment.TickCount;
        if (tickCount - _lastSaveStateTime < 5000)
        {
            return;
        }

        SaveState();
        _lastSaveStateTime = tickCount;
    }

    /// <summary>
    /// The +1 keeps the divisor above zero. For example, 3,000,000 bytes with a previous checkpoint
    /// 999 ms ago gives elapsed 1000 and a speed of 3,000,000 B/s. On the first tick the checkpoint
    /// is 0, so elapsed is the whole TickCount and the speed comes out near zero.
    /// </summary>
    private void CalculateSpeed()
    {
        var tickCount = Environment.TickCount;
        var elapsedMilliseconds = tickCount - Interlocked.Exchange(
            ref _lastSecondCheckpoint, tickCount) + 1;

        var bytesPerSecondSpeed = Interlocked.Exchange(ref _receivedBytesSizePerSecond, 0) * MillisecondsPerSecond /
                                  elapsedMilliseconds;

        _ = Interlocked.Exchange(ref _averageBytesPerSecondSpeed, bytesPerSecondSpeed);

        // Logs only while at least one worker is running.
        if (_downloaders.Any(d => d.Package?.Status == DownloadStatus.Running))
        {
            Log.Information("Progress {Progress:F2}% {c}/{t} {Speed}/s", ProgressPercentage,
                FormatSize(_receivedBytesSize), FormatSize(TotalCompressSize), FormatSize(bytesPerSecondSpeed));
        }
    }

    /// <summary>
    /// True after packages are created or state is read; false after DeleteState.
    /// </summary>
    private bool _canSaveState;

    /// <summary>
    /// A directory can be used if it does not exist, holds no files in any subfolder, or holds a
    /// saved state to resume. Only the third check runs GetSavedStatePath, which creates the temp
    /// folder there.
    /// </summary>
    public bool IsAvailableDirectory(string installDir)
    {
        return !Directory.Exists(installDir) ||
               Directory.GetFiles(installDir, "*", SearchOption.AllDirectories).Length == 0 ||
               File.Exists(GetSavedStatePath(installDir));
    }

    private long GetInstallDiskFreeSpace()
    {
        var driveInfo = new DriveInfo(Path.GetPathRoot(_installDir) ?? string.Empty);
        return driveInfo.AvailableFreeSpace;
    }

    /// <summary>
    /// Tries the saved state first and falls back to the network. The space check compares the
    /// uncompressed Size sum plus Config.DiskTempSizeRequest with free space; a drive that reports
    /// 0 free skips the check.
    /// </summary>
    public async Task Initializer(string installDir)
    {
        _installDir = installDir;

        if (!Directory.Exists(_installDir))
        {
            Directory.CreateDirectory(_installDir);
        }

        var initCacheRet = InitializerByLocal();

        if (!initCacheRet)
        {
            await InitializerByNet();
        }

        var totalSize = _fileInfos.Sum(x => x.Size);
        var freeSpace = GetInstallDiskFreeSpace();

        if (freeSpace > 0 && freeSpace < totalSize + Config.DiskTempSizeRequest)
        {
            Log.Warning("Not enough free space {dir} {freeSpace} {totalCompressSize}",
                _installDir, FormatSize(freeSpace), FormatSize(TotalCompressSize));
            throw new NotEnoughFreeSpaceException("Not enough free space",
                FormatSize(freeSpace),
                FormatSize(totalSize + Config.DiskTempSizeRequest),
                FormatSize(Config.DiskTempSizeRequest));
        }
    }

    /// <summary>
    /// Returns true only when state loaded. It recomputes the counters: a package with
    /// IsSaveComplete adds its TotalFileSize, any other adds ReceivedBytesSize, so progress resumes
    /// where it stopped.
    /// </summary>
    private bool InitializerByLocal()
    {
        if (!File.Exists(GetSavedStatePath()))
        {
            return false;
        }

        try
        {
            ReadState();

            TotalCompressSize = _fileInfos.Sum(x => x.CompressSize);
            _receivedBytesSize = _fileInfos.Sum(x => x.Package.IsSaveComplete
                ? x.Package.TotalFileSize
                : x.Package.ReceivedBytesSize);

            return true;
        }
        catch (Exception e)
        {
            Log.Warning(e, "Load sate failed");
            return false;
        }
    }

    /// <summary>
    /// Fetches the XML list with a Referrer header and builds the entries. It resets the received
    /// counter to 0, then creates packages, which also writes the first state.
    /// </summary>
    private async Task InitializerByNet()
    {
        using var client = new HttpClient(new HttpClientHandler());

        client.DefaultRequestHeaders.Referrer = new Uri("https://www.publisher.example");
        // A failed status ends the initialization, as a failed request does.
        var response = await client.GetAsync(Config.GetRepairEntryXmlUrl());
        if (response.IsSuccessStatusCode == false)
        {
            Log.Error("Failed to get repair entry. {StatusCode}", response.StatusCode);
            throw new HttpRequestException("Failed to get repair entry. " + response.StatusCode);
        }

        var xmlContent = await response.Content.ReadAsStringAsync();
        _fileInfos = ParseFileList(xmlContent, _installDir);

        TotalCompressSize = _fileInfos.Sum(x => x.CompressSize);
        _receivedBytesSize = 0;

        await StartCreateDownloadPackages();
    }

    private readonly DownloadService[] _downloaders;

    /// <summary>
    /// Creates an empty marker file named by Localization.TipFileName in the install directory,
    /// then arms the timer at once with a one-second period.
    /// </summary>
    public async Task StartInstall()
    {
        Log.Information("Start install");

        WritePlatformIniIfEmbedded();

        File.Create(Path.Join(_installDir, Localization.TipFileName)).Dispose();

        _progressLoggerTimer.Change(0, MillisecondsPerSecond);


        var downloaderTasks = new Task[_downloaders.Length];
        var fileIndex = 0;
        // Each free worker slot takes the next file that is not yet installed. WhenAny waits for a
        // slot to finish before the next round hands out more files; with no slot busy (every
        // remaining file is installed) there is nothing to wait for.
        while (!CancellationTokenSource.IsCancellationRequested && fileIndex < _fileInfos.Count)
        {
            for (var i = 0; i < _downloaders.Length; i++)
            {
                if (CancellationTokenSource.IsCancellationRequested)
                {
                    break;
                }

                if (!(downloaderTasks[i] == null || downloaderTasks[i].IsCompleted))
                {
                    continue;
                }

                while (fileIndex < _fileInfos.Count && _fileInfos[fileIndex].IsInstalled)
                {
                    fileIndex++;
                }

                if (fileIndex >= _fileInfos.Count)
                {
                    break;
                }

                var currentFileInfo = _fileInfos[fileIndex];

                var downloader = _downloaders[i];
                // currentFileInfo and downloader are copied into locals, so the closure does not
                // see later changes to fileIndex or i.
                downloaderTasks[i] = Task.Run(async () => { await currentFileInfo.StartInstall(downloader); });
                fileIndex++;
            }

            // OfType drops empty slots. If no task was ever started, WhenAny gets a completed task
            // instead of an empty set, which it would reject with an exception.
            _ = await Task.WhenAny(downloaderTasks.OfType<Task>().DefaultIfEmpty(Task.CompletedTask));
        }

        // Waits for downloads still running, even after cancellation, before the timer stops.
        await Task.WhenAll(downloaderTasks.OfType<Task>());
        _progressLoggerTimer.Change(Timeout.Infinite, Timeout.Infinite);

        // On cancel, the marker file and the state file stay, so a later run can resume.
        if (CancellationTokenSource.IsCancellationRequested)
        {
            Log.Information("Install cancel");
            return;
        }

        Log.Information("Install finished");
        File.Delete(Path.Join(_installDir, Localization.TipFileName));

        CleanInstallDir();
    }

    /// <summary>
    /// If an embedded platform.ini resource exists, it is copied to UserData/platform.ini,
    /// replacing any file there; if not, any existing file is deleted. Failures are only logged.
    /// </summary>
    private void WritePlatformIniIfEmbedded()
    {
        var assembly = typeof(GameFileInstaller).Assembly;
        using var stream = assembly.GetManifestResourceStream("platform.ini");
        var userDataDir = Path.Join(_installDir, "UserData");
        var platformIniPath = Path.Join(userDataDir, "platform.ini");
        if (stream == null)
        {
            try
            {
                if (File.Exists(platformIniPath))
                {
                    File.Delete(platformIniPath);
                    Log.Information("Delete platform.ini {path}", platformIniPath);
                }
            }
            catch (Exception e)
            {
                Log.Warning(e, "Delete platform.ini failed");
            }

            return;
        }

        try
        {
            _ = Directory.CreateDirectory(userDataDir);
            using var fileStream = new FileStream(platformIniPath, FileMode.Create, FileAccess.Write, FileShare.None);
            stream.CopyTo(fileStream);
            Log.Information("Write platform.ini {path}", platformIniPath);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Write platform.ini failed");
        }
    }

    /// <summary>
    /// DeleteState goes through GetSavedStatePath, which recreates the temp folder if it is
    /// missing, so GetFiles always has a folder to scan. Leftover files are only logged before the
    /// recursive delete.
    /// </summary>
    private void CleanInstallDir()
    {
        var tmpDir = Path.Join(_installDir, Config.DownloadTempDir);

        DeleteState();

        var remainingFiles = Directory.GetFiles(tmpDir, "*.*", SearchOption.AllDirectories);
        if (remainingFiles.Length > 0)
        {
            Log.Warning("Temp dir not empty {dir}", tmpDir);
            foreach (var file in remainingFiles)
            {
                Log.Warning("  {fileName}", file);
            }
        }

        try
        {
            Directory.Delete(tmpDir, true);
            Log.Information("Delete temp dir {dir}", tmpDir);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Delete temp dir failed {dir}", tmpDir);
        }
    }

    /// <summary>
    /// Entries are keyed by lower-case RawName, so duplicate names collapse and the last one wins.
    /// The three extra entries have zero sizes and an empty md5, and they replace any listed entry
    /// with the same name. A missing size attribute becomes 0, and a non-numeric one makes
    /// long.Parse throw.
    /// </summary>
    private List<FileInfo> ParseFileList(string xmlContent, string installDir)
    {
        var fileInfos = new List<FileInfo>();
        var xmlDoc = new XmlDocument();

        // The list may carry attribute values without quotes, which LoadXml would reject.
        var fixedContent = FixXmlAttributes(xmlContent);
        xmlDoc.LoadXml(fixedContent);

        var nodes = xmlDoc.SelectNodes("/root/filelist/file");
        if (nodes == null)
        {
            return fileInfos;
        }

        var dic = new Dictionary<string, FileInfo>();

        foreach (XmlNode? node in nodes)
        {
            if (node?.Attributes == null)
            {
                continue;
            }

            var fileInfo = new FileInfo(
                node.InnerText,
                long.Parse(node.Attributes["compress_size"]?.Value ?? "0"),
                long.Parse(node.Attributes["size"]?.Value ?? "0"),
                node.Attributes["md5"]?.Value ?? string.Empty,
                installDir, this);

            dic[fileInfo.RawName.ToLower()] = fileInfo;
        }

        {
            var fileInfo = new FileInfo(Localization.GameRepairExe, 0, 0, "", installDir, this);
            dic[fileInfo.RawName.ToLower()] = fileInfo;
        }

        {
            var fileInfo = new FileInfo("vcredist_x862022.exe", 0, 0, "", installDir, this);
            dic[fileInfo.RawName.ToLower()] = fileInfo;
        }

        {
            var fileInfo = new FileInfo("vcredist_x862008.exe", 0, 0, "", installDir, this);
            dic[fileInfo.RawName.ToLower()] = fileInfo;
        }


        fileInfos.AddRange(dic.Values);

        // Sorted by compressed size, largest first, then interleaved so that large and small files
        // alternate. For example, with sizes 5,4,3,2,1, mid=3, left=[5,4,3] and right=[1,2], which
        // gives 1,5,2,4,3.
        fileInfos.Sort((x, y) => -x.CompressSize.CompareTo(y.CompressSize));
        var mid = fileInfos.Count / 2 + 1;

        var left = fileInfos.Take(mid).ToArray();
        var right = fileInfos.Skip(mid).Reverse().ToArray();

        fileInfos.Clear();

        fileInfos.AddRange(left);

        // Inserting from the last index down means each insertion point still counts only
        // left-side items before it, so right[k] lands just before left[k]. Because mid is more
        // than half the count, right is never longer than left.
        for (var index = right.Length - 1; index >= 0; index--)
        {
            fileInfos.Insert(index, right[index]);
        }

        return fileInfos;
    }

    /// <summary>
    /// For example, size=123 becomes size="123". A value that already starts with a quote does not
    /// match, because the value class excludes quotes.
    /// </summary>
    private static string FixXmlAttributes(string xml)
    {
        return Regex.Replace(
            xml,
            @"(\w+)=([^>\s""']+)",
            "$1=\"$2\"");
    }

    /// <summary>
    /// For example, 1536 gives "1.50 KB". GB is the largest unit, so 2 TB shows as "2048.00 GB",
    /// and values below 1024, negatives included, keep the B unit.
    /// </summary>
    private static string FormatSize(double bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        var index = 0;

        while (bytes >= 1024 && index < units.Length - 1)
        {
            bytes /= 1024;
            index++;
        }

        return $"{bytes:F2} {units[index]}";
    }

    /// <summary>
    /// Only logs; it does not change any counter or state.
    /// </summary>
    private void OnDownloadFileCompleted(object? sender, AsyncCompletedEventArgs e)
    {
        if (e.UserState is not DownloadPackage d)
        {
            Log.Warning("OnDownloadFileCompleted null package");
            return;
        }

        Log.Verbose("OnDownloadFileCompleted {name} {state} {url}", d.FileName, d.Status, d.Urls[0]);
    }

    /// <summary>
    /// Each progress event adds its new bytes to both the overall counter and the per-second
    /// counter.
    /// </summary>
    private void OnDownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
    {
        _ = Interlocked.Add(ref _receivedBytesSize, e.ProgressedByteSize);
        _ = Interlocked.Add(ref _receivedBytesSizePerSecond, e.ProgressedByteSize);
    }

    private void OnChunkDownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
    {
    }

    private void OnDownloadStarted(object? sender, DownloadStartedEventArgs e)
    {
    }

    /// <summary>
    /// Pauses every worker, then saves, so the state file holds the bytes received up to the pause.
    /// </summary>
    public void Pause()
    {
        foreach (var d in _downloaders)
        {
            d.Pause();
        }

        SaveState();
    }

    public void Resume()
    {
        foreach (var d in _downloaders)
        {
            d.Resume();
        }
    }

    /// <summary>
    /// Pauses and saves first, then cancels the token so StartInstall stops handing out files, then
    /// cancels each worker's download.
    /// </summary>
    public void Exit()
    {
        Pause();
        CancellationTokenSource.Cancel();

        foreach (var d in _downloaders)
        {
            d.CancelAsync();
        }
    }

    /// <summary>
    /// Takes the file's bytes off the overall counter: its received bytes, or its total size when
    /// nothing is recorded. For example, 0 received with a TotalFileSize of 4096 subtracts 4096.
    /// </summary>
    public void OnRetryDownload(FileInfo fileInfo)
    {
        var downSize = fileInfo.Package.ReceivedBytesSize == 0
            ? fileInfo.Package.TotalFileSize
            : fileInfo.Package.ReceivedBytesSize;
        _ = Interlocked.Add(ref _receivedBytesSize, -downSize);
    }

    /// <summary>
    /// Returns the RawName of every entry whose AnErrorEncountered is set.
    /// </summary>
    public string[] GetFailedFiles()
    {
        return _fileInfos.Where(d => d.AnErrorEncountered).Select(d => d.RawName).ToArray();
    }
}
