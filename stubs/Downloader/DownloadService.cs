// Stand-in for the Downloader package, which the NuGet registry here does not serve. It holds only
// the members that the installer calls and downloads each file in one HTTP stream, so the settings
// that only a chunked download needs stay plain properties.
using System;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Downloader;

public class DownloadConfiguration
{
    public int ChunkCount { get; set; }
    public bool ParallelDownload { get; set; }
    public int MaxTryAgainOnFailure { get; set; }
    public int ParallelCount { get; set; }
    /// <summary>
    /// This stub ignores the setting. The Downloader package uses it to set the file to its full
    /// size before writing.
    /// </summary>
    public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
    public long MinimumChunkSize { get; set; }
    public RequestConfiguration RequestConfiguration { get; set; } = new();
}

public class RequestConfiguration
{
    public string Referer { get; set; }
}

public enum DownloadStatus
{
    None,
    Created,
    Running,
    Paused,
    Stop,
    Completed,
    Failed
}

public class Chunk
{
    public long Length { get; set; }
    public long Position { get; set; }

    public bool IsDownloadCompleted() => Length > 0 && Position >= Length;
}

public class DownloadPackage
{
    public string[] Urls { get; set; }
    public string FileName { get; set; }
    public DownloadStatus Status { get; set; }
    public long TotalFileSize { get; set; }
    public long ReceivedBytesSize { get; set; }
    public bool IsSaveComplete { get; set; }
    public Chunk[] Chunks { get; set; }
}

public class DownloadStartedEventArgs : EventArgs
{
}

public class DownloadProgressChangedEventArgs : EventArgs
{
    public DownloadProgressChangedEventArgs(long progressedByteSize)
    {
        ProgressedByteSize = progressedByteSize;
    }

    // Bytes received since the previous event.
    public long ProgressedByteSize { get; }
}

public class DownloadService
{
    private static readonly HttpClient Client = new();
    private readonly DownloadConfiguration _configuration;
    private readonly object _gate = new();
    private TaskCompletionSource<bool> _resumed = NewSignal(true);
    private CancellationTokenSource _cancel = new();

    public DownloadService(DownloadConfiguration configuration)
    {
        _configuration = configuration;
    }

    public DownloadPackage Package { get; private set; } = new();

    public event EventHandler<DownloadStartedEventArgs> DownloadStarted;
    public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;
    public event EventHandler<DownloadProgressChangedEventArgs> ChunkDownloadProgressChanged;
    public event EventHandler<AsyncCompletedEventArgs> DownloadFileCompleted;

    public async Task DownloadFileTaskAsync(DownloadPackage package, CancellationToken cancellationToken = default)
    {
        Package = package;
        lock (_gate)
        {
            _cancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            package.Status = _resumed.Task.IsCompleted ? DownloadStatus.Running : DownloadStatus.Paused;
        }

        var token = _cancel.Token;
        package.IsSaveComplete = false;
        DownloadStarted?.Invoke(this, new DownloadStartedEventArgs());

        Exception error = null;
        for (var attempt = 0; attempt <= _configuration.MaxTryAgainOnFailure && !token.IsCancellationRequested; attempt++)
        {
            try
            {
                await Transfer(package, token).ConfigureAwait(false);
                error = null;
                break;
            }
            catch (Exception e) when (!token.IsCancellationRequested)
            {
                error = e;
            }
            catch (Exception)
            {
                break;
            }
        }

        if (token.IsCancellationRequested)
        {
            package.Status = DownloadStatus.Stop;
        }
        else if (error != null)
        {
            package.Status = DownloadStatus.Failed;
        }
        else
        {
            package.Status = DownloadStatus.Completed;
            package.IsSaveComplete = true;
        }

        DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(error, package.Status == DownloadStatus.Stop, package));
    }

    private async Task Transfer(DownloadPackage package, CancellationToken token)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, package.Urls[0]);
        if (!string.IsNullOrEmpty(_configuration.RequestConfiguration.Referer))
        {
            request.Headers.Referrer = new Uri(_configuration.RequestConfiguration.Referer);
        }

        using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();

        var chunk = new Chunk { Length = response.Content.Headers.ContentLength ?? 0 };
        package.TotalFileSize = chunk.Length;
        package.ReceivedBytesSize = 0;
        package.Chunks = new[] { chunk };

        using var body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        // FileMode.Create makes every attempt, and every call with a saved package, start from
        // byte zero. The Downloader package instead continues from the positions kept in the
        // package's chunks.
        using var file = new FileStream(package.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
        var buffer = new byte[81920];
        while (true)
        {
            await WaitWhilePaused(token).ConfigureAwait(false);
            var read = await body.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false);
            if (read == 0)
            {
                break;
            }

            await file.WriteAsync(buffer, 0, read, token).ConfigureAwait(false);
            chunk.Position += read;
            package.ReceivedBytesSize += read;
            var progress = new DownloadProgressChangedEventArgs(read);
            ChunkDownloadProgressChanged?.Invoke(this, progress);
            DownloadProgressChanged?.Invoke(this, progress);
        }

        if (chunk.Length > 0 && chunk.Position != chunk.Length)
        {
            throw new IOException($"Transfer ended at {chunk.Position} of {chunk.Length} bytes");
        }
    }

    // Holds the transfer while paused; a cancel ends the wait.
    private async Task WaitWhilePaused(CancellationToken token)
    {
        var resumed = _resumed.Task;
        if (resumed.IsCompleted)
        {
            return;
        }

        var cancelled = new TaskCompletionSource<bool>();
        using (token.Register(() => cancelled.TrySetCanceled()))
        {
            await await Task.WhenAny(resumed, cancelled.Task).ConfigureAwait(false);
        }
    }

    public void Pause()
    {
        lock (_gate)
        {
            if (_resumed.Task.IsCompleted)
            {
                _resumed = NewSignal(false);
            }

            if (Package.Status == DownloadStatus.Running)
            {
                Package.Status = DownloadStatus.Paused;
            }
        }
    }

    public void Resume()
    {
        lock (_gate)
        {
            if (Package.Status == DownloadStatus.Paused)
            {
                Package.Status = DownloadStatus.Running;
            }

            _resumed.TrySetResult(true);
        }
    }

    public void CancelAsync()
    {
        lock (_gate)
        {
            _cancel.Cancel();
        }
    }

    private static TaskCompletionSource<bool> NewSignal(bool set)
    {
        var signal = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (set)
        {
            signal.SetResult(true);
        }

        return signal;
    }
}
