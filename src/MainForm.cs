/*
 * Drives a borderless installer window through a small state machine: idle, fetching the file
 * list, downloading with pause and resume, then launching the game on success or a repair tool on
 * failure. A button click, or accepting a prior unfinished install, starts a worker thread that
 * calls the GameFileInstaller and moves the form between states with GoToState, which runs the
 * matching UI handler on the UI thread. A 333 ms thread-pool timer marshals progress refreshes
 * onto the UI thread while downloading. The install directory is saved in the registry once the
 * file list is fetched, and cleared on completion or when the user declines to resume, so a
 * restart can offer to continue.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

using Serilog;

namespace MatInstaller;

public partial class MainForm : Form
{
    /// <summary>
    /// Set while the left button is held on the form background; only the mouse-move handler reads
    /// it.
    /// </summary>
    private bool                            _isDragging;
    /// <summary>
    /// Written by GoToState from both the UI thread and the install worker thread, and read by the
    /// timer tick, the close logic and StartInstall.
    /// </summary>
    private InstallerState                  _state;
    /// <summary>
    /// Cursor position in client coordinates at mouse-down, subtracted on each move so the grabbed
    /// point stays under the cursor.
    /// </summary>
    private Point                           _startPoint = new(0, 0);
    private string                          _installDir = string.Empty;
    private readonly GameFileInstaller      _gameFileInstaller = new();
    /// <summary>
    /// Full width of the progress bar image, captured before the bar is shrunk to zero; each tick
    /// scales the bar against it.
    /// </summary>
    private int                             _picProgressWidth;
    private readonly System.Threading.Timer _tickTimer;
    /// <summary>
    /// Set by each drag move so the next timer tick skips one refresh.
    /// </summary>
    private bool                            _skipUpdate;
    private Thread?                         _startInstallThread;
    /// <summary>
    /// Lets OnMainFormClosing allow a close that the code itself requested.
    /// </summary>
    private bool                            _forceClose;
    private readonly ChannelConfig          _channelConfig;
    
    /// <summary>
    /// Only GoToState changes the current state.
    /// </summary>
    private enum InstallerState
    {
        Idle,
        Fetch,
        Downloading,
        Paused,
        Completed,
        Failed,
        Exit
    }

    /// <summary>
    /// InitializeComponent must run first because the later steps set control text and sizes.
    /// AutoSelectInstallDir may already start an install, and the timer starts last with a due time
    /// of 0, so its first tick is requested at once; a failing early Invoke is swallowed by the
    /// static OnTick.
    /// </summary>
    public MainForm()
    {
        InitializeComponent();
        _channelConfig = ChannelConfig.LoadFromEmbedded();
        InitializeComponentInternal();
        AutoSelectInstallDir();
        _tickTimer = new System.Threading.Timer(OnTick, this, 0, 333);
    }
    
    private static string GetVersionFromMetadata()
    {
        try
        {
            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return "v" + (version?.ToString() ?? "0.u");
        }
        catch (Exception)
        {
            return "v0.u";
        }
    }
    
    /// <summary>
    /// Clears the designer's placeholder texts and empties the progress bar.
    /// </summary>
    private void InitializeComponentInternal()
    {
        Text                    = Localization.FormText;
        tlbInstallDir.Text      = string.Empty;
        tlbInstallState.Text    = string.Empty;
        tlbInstallProgress.Text = string.Empty;
        tlbInstallSpeed.Text    = string.Empty;
        // The width must be read before the next line sets it to 0, or the bar would have no full
        // size to grow toward.
        _picProgressWidth       = picInstallProgress.Size.Width;
        picInstallProgress.Size = new Size(0, picInstallProgress.Size.Height);
        
        // The designer sets TransparencyKey to Lime, so pixels turned into that color by
        // PreprocessImageByAlpha show through the borderless window.
        BackgroundImage         = PreprocessImageByAlpha(BackgroundImage as Bitmap, TransparencyKey);

        tlbVersion.Text         = GetVersionFromMetadata();
    }

    /// <summary>
    /// Either resumes a saved, partly filled install directory or picks a default one.
    /// </summary>
    private void AutoSelectInstallDir()
    {
        _installDir = RegHelper.ReadConfigKey(Config.InstallDirKeyName);
        tlbInstallDir.Text = _installDir;

        // Resuming is offered only when the saved directory exists and already holds at least one
        // file or folder; a missing or empty one falls through to the default choice.
        if (Directory.Exists(_installDir) && Directory.EnumerateFileSystemEntries(_installDir).Any())
        {
            var result = MessageBox.Show(Localization.ContinueUnfinishedInstallation(_installDir), Localization.MsgBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (result == DialogResult.Yes)
            {
                // State is still Idle here, so this moves to Fetch and launches the worker thread;
                // the saved registry key is left in place.
                StartOrPauseInstall();
                return;
            }
        }

        // Declining, or having nothing to resume, clears the saved directory so the next launch
        // does not ask again.
        RegHelper.SaveConfigKey(Config.InstallDirKeyName, string.Empty);
        _installDir = string.Empty;
        
        if (_installDir != string.Empty)
            return;
        
        // Only drives that report IsReady are considered.
        var drives = DriveInfo.GetDrives().Where(d => d.IsReady).ToList();
        if (drives.Count == 1)
        {
            _installDir                 = Path.Combine(drives[0].Name, Localization.DefaultInstallDirName);
            tlbInstallDir.Text          = _installDir;
        }
        else
        {
            // With several drives, the first drive not starting with C whose free space exceeds
            // Config.AutoSelectDiskSizeLimit wins: C:, D: below the limit and E: above it give E:\
            // plus the default folder name. With no such drive it falls back to C:\.
            var availableDrive          = drives.Where(d => !d.Name.StartsWith("C")).ToList()
                .FirstOrDefault(d => d.AvailableFreeSpace > Config.AutoSelectDiskSizeLimit);
            _installDir                 = Path.Combine(availableDrive?.Name ?? @"C:\", Localization.DefaultInstallDirName);
            tlbInstallDir.Text          = _installDir;
        }
    }

    /// <summary>
    /// Called on the UI thread by the start button and from the constructor; the branch depends on
    /// the current state.
    /// </summary>
    private void StartOrPauseInstall()
    {
        switch (_state)
        {
            case InstallerState.Idle:
            {
                // State moves to Fetch before the thread starts, so OnFetch disables the button
                // and a second click cannot start another worker.
                GoToState(InstallerState.Fetch);
                _startInstallThread = new Thread(StartInstall);
                _startInstallThread.Start();
                break;
            }
            case InstallerState.Paused:
            {
                // Resume and pause only toggle the installer; the worker thread keeps blocking in
                // StartInstall meanwhile.
                _gameFileInstaller.Resume();
                GoToState(InstallerState.Downloading);
                break;
            }
            case InstallerState.Downloading:
            {
                _gameFileInstaller.Pause();
                GoToState(InstallerState.Paused);
                break;
            }
            // Clicks during fetching or exiting are ignored, while Completed, Failed and any
            // unknown state throw.
            case InstallerState.Fetch:
                break;
            case InstallerState.Completed:
                throw new Exception("Invalid state");
            case InstallerState.Failed:
                throw new Exception("Invalid state");
            case InstallerState.Exit:
                break;
            default:
                throw new Exception("Invalid state");
        }
    }

    /// <summary>
    /// Runs on the worker thread: checks the directory, fetches the file list, downloads, and then
    /// hands off to OnCompleted or OnFailed. Each exit path either returns the form to Idle or
    /// closes it.
    /// </summary>
    private void StartInstall()
    {
        // A directory the installer rejects sends the form back to Idle so the user can choose
        // another.
        if (!_gameFileInstaller.IsAvailableDirectory(_installDir))
        {
            MessageBox.Show(Localization.InstallDirNotEmpty, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            GoToState(InstallerState.Idle);
            return;
        }

        // 取文件列表
        try
        {
            SkyEye.PostClientStart(SkyEye.BeginFetch);
            // Wait blocks this worker thread, not the UI, and wraps any task failure in an
            // AggregateException.
            _gameFileInstaller.Initializer(_installDir).Wait();
            SkyEye.PostClientStart(SkyEye.EndFetch);
        }
        catch (AggregateException aggregateException)
        {
            // Flatten merges nested AggregateExceptions so the free-space check sees every inner
            // exception.
            var flat = aggregateException.Flatten();

            // Lack of disk space is the only fetch failure handled without closing: the user is
            // told and the form returns to Idle to pick another directory. Any other failure
            // closes the installer.
            if (flat.InnerExceptions.Any(e => e is NotEnoughFreeSpaceException))
            {
                var last = flat.InnerExceptions.OfType<NotEnoughFreeSpaceException>().First();
                
                MessageBox.Show(Localization.NotEnoughFreeSpace(last), Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                
                SkyEye.PostClientStart(SkyEye.FetchFailNotEnoughFreeSpace, last);
                GoToState(InstallerState.Idle);
            }
            else
            {
                Log.Warning(aggregateException, "Initializer failed");
                
                MessageBox.Show(Localization.FetchFailed, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                SkyEye.PostClientStart(SkyEye.FetchFailGeneral, aggregateException);
                ForceClose();
            }
            
            return;
        }
        catch (Exception ex)
        {
            // Exceptions of any other type also close the installer, but without a SkyEye report.
            Log.Warning(ex, "Initializer failed");
            
            MessageBox.Show(Localization.FetchFailed, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            ForceClose();
            
            return;
        }

        // Downloading is entered only after the file list is fetched, which re-enables the pause
        // and close buttons.
        GoToState(InstallerState.Downloading);
        
        // Saving the directory now is what lets AutoSelectInstallDir offer to resume after a
        // restart.
        RegHelper.SaveConfigKey(Config.InstallDirKeyName, _installDir);
        
        // 开始安装
        try
        {
            SkyEye.PostClientStart(SkyEye.BeginInstall);
            // Blocks until the installer finishes, including time spent paused and an early stop
            // after Exit.
            _gameFileInstaller.StartInstall().Wait();
            SkyEye.PostClientStart(SkyEye.EndInstall);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "InstallFailed failed");

            MessageBox.Show(Localization.InstallFailed, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            
            SkyEye.PostClientStart(SkyEye.InstallFailGeneral, ex);
            ForceClose();
            
            return;
        }

        // The user confirmed closing during the download and OnExit told the installer to exit, so
        // the wait above returned early and the form closes without completion or repair.
        if (_state == InstallerState.Exit)
        {
            ForceClose();
            return;
        }
        
        var failedFiles = _gameFileInstaller.GetFailedFiles();
        
        // A -forceFailed command-line argument replaces the result with two fixed names so the
        // failure path can be exercised.
        if (Environment.GetCommandLineArgs().Contains("-forceFailed"))
        {
            Log.Information("Force failed test");
            
            MessageBox.Show("Force failed test", Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

            failedFiles = new[] { "test1", "test2" };
        }
        
        // 成功
        if (failedFiles.Length == 0)
        {
            GoToState(InstallerState.Completed);
        }
        // 失败
        else
        {
            foreach (var file in failedFiles)
                Log.Warning("Install failed {file}", file);
            
            // Waiting on the async repair flow keeps this thread alive until OnFailed has closed
            // the form.
            OnFailed().Wait();
        }
    }

    /// <summary>
    /// Stores the new state and runs its UI handler on the UI thread; Invoke is synchronous, so the
    /// handler has finished when this returns. Failed has no handler because StartInstall calls
    /// OnFailed directly.
    /// </summary>
    private void GoToState(InstallerState newState)
    {
        Log.Information("Go to state {state}", newState);
        // Set first: OnExit cancels the install, and the install thread then reads _state.
        _state = newState;

        switch (newState)
        {
            case InstallerState.Idle:
                TryInvoke(OnIdle);
                break;
            case InstallerState.Fetch:
                TryInvoke(OnFetch);
                break;
            case InstallerState.Downloading:
                TryInvoke(OnDownloading);
                break;
            case InstallerState.Paused:
                TryInvoke(OnPause);
                break;
            case InstallerState.Completed:
                TryInvoke(OnCompleted);
                break;
            case InstallerState.Failed:
                break;
            case InstallerState.Exit:
                TryInvoke(OnExit);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
        }
    }


    /// <summary>
    /// Runs the action directly on the UI thread and through a blocking Invoke from any other
    /// thread, as happens for calls from the worker and from ForceClose.
    /// </summary>
    private void TryInvoke(Action action)
    {
        if (InvokeRequired)
        {
            Invoke(action);
        }
        else
        {
            action();
        }
    }


    /// <summary>
    /// Restores the controls that Fetch disabled and shows the start image again.
    /// </summary>
    private void OnIdle()
    {
        tsBtnClose.Enabled                      = true;
        picBtnStartOrPause.Enabled              = true;
        btnSelInstallDir.Enabled                = true;
        tlbInstallProgress.Text                 = string.Empty;
        tlbInstallSpeed.Text                    = string.Empty;
        tlbInstallState.Text                    = string.Empty;
        picBtnStartOrPause.BackgroundImage      = Properties.Resources.act_imdownload_button;
    }
    
    /// <summary>
    /// Every button is disabled while fetching, and the close logic ignores the Fetch state, so
    /// fetching cannot be interrupted from the UI.
    /// </summary>
    private void OnFetch()
    {
        tsBtnClose.Enabled                      = false;
        picBtnStartOrPause.Enabled              = false;
        btnSelInstallDir.Enabled                = false;
        tlbInstallState.Text                    = Localization.FetchFileListTip;
        picBtnStartOrPause.BackgroundImage      = Properties.Resources.act_pausedownload_button_black;
    }
    
    private void OnDownloading()
    {
        tsBtnClose.Enabled                      = true;
        picBtnStartOrPause.Enabled              = true;
        btnSelInstallDir.Enabled                = false;
        tlbInstallState.Text                    = "";
        picBtnStartOrPause.BackgroundImage      = Properties.Resources.act_pausedownload_button;
    }
    
    private void OnPause()
    {
        tsBtnClose.Enabled                      = true;
        picBtnStartOrPause.Enabled              = true;
        btnSelInstallDir.Enabled                = false;
        picBtnStartOrPause.BackgroundImage      = Properties.Resources.act_continuedownload_button;
        _gameFileInstaller.Pause();
    }
    
    /// <summary>
    /// Disables every control and asks the installer to exit; the worker sees the Exit state once
    /// its install wait returns.
    /// </summary>
    private void OnExit()
    {
        tsBtnClose.Enabled                      = false;
        picBtnStartOrPause.Enabled              = false;
        btnSelInstallDir.Enabled                = false;
        tlbInstallState.Text                    = Localization.ExitingTip;
        _gameFileInstaller.Exit();
    }
    
    private void OnCompleted()
    {
        tsBtnClose.Enabled                      = false;
        picBtnStartOrPause.Enabled              = false;
        btnSelInstallDir.Enabled                = false;
        
        // Stopping the timer keeps a later tick from overwriting the final 100% text.
        _tickTimer.Change(Timeout.Infinite, Timeout.Infinite);
            
        tlbInstallProgress.Text                 = "100%";
        tlbInstallSpeed.Text                    = string.Empty;
        tlbInstallState.Text                    = string.Empty;
            
        var gameExe                             = Path.Combine(_installDir, Localization.GameBinExe);
        ShortcutHelper.CreateShortcut(gameExe, Localization.ShortcutName);

        // A launch failure is logged and reported but does not stop the cleanup and close below.
        try
        {
            SkyEye.PostClientStart(SkyEye.StartLaunch);
            Process.Start(new ProcessStartInfo { FileName = gameExe, WorkingDirectory = _installDir, UseShellExecute = true });
            SkyEye.PostClientStart(SkyEye.EndLaunch);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to start game");
            SkyEye.PostClientStart(SkyEye.LaunchFailGeneral, ex);
        }
            
        // Clearing the saved directory means the next run will not offer to resume a finished
        // install.
        RegHelper.SaveConfigKey(Config.InstallDirKeyName, string.Empty);

        ForceClose();
    }

    /// <summary>
    /// Called from the worker thread, so control changes go through TryInvoke while the message
    /// boxes and the download run on the worker.
    /// </summary>
    private async Task OnFailed()
    {
        TryInvoke(() =>
        {
            tsBtnClose.Enabled                      = false;
            picBtnStartOrPause.Enabled              = false;
            btnSelInstallDir.Enabled                = false;
            tlbInstallSpeed.Text                    = string.Empty;
            tlbInstallState.Text                    = string.Empty;
        });
        
        // Create Shortcut   
        var gameExe = Path.Combine(_installDir, Localization.GameBinExe);
        ShortcutHelper.CreateShortcut(gameExe, Localization.ShortcutName);
        
        var gameRepairExe = Path.Combine(_installDir, Localization.GameRepairExe);
        MessageBox.Show(Localization.NeedRepair, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        
        SkyEye.PostClientStart(SkyEye.StartRepair);
        // Fallback chain: launch the repair executable from the install directory; if that throws,
        // download it into the same directory and launch it; if that also fails, report it and
        // open the directory in Explorer.
        try
        {
            Process.Start(new ProcessStartInfo { FileName = gameRepairExe, WorkingDirectory = _installDir, UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to start repair");

            try
            {
                TryInvoke(() =>
                {
                    tlbInstallState.Text = Localization.DownloadRepair;
                });
                
                var downloadUrl = Config.GetRepairExeUrl();
                Log.Information("download {url}", downloadUrl);
        
                // A non-success HTTP status throws here and lands in the inner catch;
                // FileMode.Create overwrites any existing file.
                using (var client = new HttpClient())
                using (var response = (await client.GetAsync(downloadUrl)).EnsureSuccessStatusCode())
                using (var fs = new FileStream(Path.Join(_installDir, Localization.GameRepairExe), FileMode.Create))
                {
                    await response.Content.CopyToAsync(fs);

                    // The file is flushed and closed before launching so the new process finds the
                    // whole executable with no open handle; the using block alone would close it
                    // only after Process.Start.
                    fs.Flush();
                    fs.Close();
                    
                    Log.Information("download finish, try launch {bin}", gameRepairExe);
                    Process.Start(new ProcessStartInfo { FileName = gameRepairExe, WorkingDirectory = _installDir, UseShellExecute = true });
                }
            }
            catch (Exception ex2)
            {
                Log.Error(ex2, "Failed to start repair");
                
                SkyEye.PostClientStart(SkyEye.RepairFailGeneral, ex2);
                MessageBox.Show(Localization.RepairFailed, Localization.MsgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                Process.Start("explorer.exe", _installDir);
            }
        }
        
        // EndRepair is posted and the form closed on every path, including the Explorer fallback.
        SkyEye.PostClientStart(SkyEye.EndRepair);
        
        ForceClose();
    }

    /// <summary>
    /// Only works in Idle; cancelling the dialog leaves the current directory unchanged.
    /// </summary>
    private void ShowInstallDirBrowserDialog()
    {
        if (_state != InstallerState.Idle)
            return;
        
        using var folderBrowserDialog = new FolderBrowserDialog();
        var result              = folderBrowserDialog.ShowDialog();
        if (result != DialogResult.OK)
            return;
        
        _installDir             = folderBrowserDialog.SelectedPath;
        tlbInstallDir.Text      = _installDir;
        
        SkyEye.PostClientStart(SkyEye.SelectInstallDir);
    }

    /// <summary>
    /// Together with the move and up handlers, lets the borderless form be dragged by its
    /// background with the left button.
    /// </summary>
    private void OnMainFormMouseDown(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left)
            return;
        _isDragging = true;
        _startPoint = new Point(e.X, e.Y);
    }

    private void OnMainFormMouseMove(object sender, MouseEventArgs e)
    {
        if (!_isDragging)
            return;
        // Example: grabbed at client (100, 40) with the cursor now at screen (600, 300), the form
        // moves to (500, 260).
        var p   = PointToScreen(new Point(e.X, e.Y));
        p.Offset(-_startPoint.X, -_startPoint.Y);
        Location    = p;
        _skipUpdate = true;
    }

    private void OnMainFormMouseUp(object sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left)
            return;
        _isDragging = false;
    }

    /// <summary>
    /// Returns a new 32-bit ARGB copy in which each pixel whose alpha is below the threshold
    /// becomes the opaque transparent color, so TransparencyKey can cut it out; other pixels keep
    /// their color and alpha. The original bitmap is not modified.
    /// </summary>
    private static Bitmap PreprocessImageByAlpha(Bitmap original, Color transparentColor, byte alphaThreshold = 128)
    {
        // 确保原始图像不为null
        if (original == null)
        {
            throw new ArgumentNullException(nameof(original));
        }
        
        // 转换为 32-bit ARGB 格式
        Bitmap argbBitmap;
        // Drawing onto a fresh Format32bppArgb bitmap normalizes other pixel formats so each pixel
        // is exactly four bytes.
        if (original.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb)
        {
            argbBitmap = new Bitmap(original.Width, original.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(argbBitmap))
            {
                g.DrawImage(original, new Rectangle(0, 0, argbBitmap.Width, argbBitmap.Height));
            }
        }
        else
        {
            argbBitmap = new Bitmap(original);
        }

        // 锁定位图数据以进行直接像素操作
        var bitmapData = argbBitmap.LockBits(new Rectangle(0, 0, argbBitmap.Width, argbBitmap.Height), 
            System.Drawing.Imaging.ImageLockMode.ReadWrite, argbBitmap.PixelFormat);

        try
        {
            const int bytesPerPixel = 4;
            // Indexing by Stride, the byte length of one row, keeps the offsets correct whatever
            // padding a row carries.
            var byteCount = bitmapData.Stride * bitmapData.Height;
            var pixels = new byte[byteCount];
            Marshal.Copy(bitmapData.Scan0, pixels, 0, byteCount);

            for (var y = 0; y < bitmapData.Height; y++)
            {
                for (var x = 0; x < bitmapData.Width; x++)
                {
                    // With a stride of 4624 bytes, pixel (3, 2) starts at 2 * 4624 + 3 * 4 = 9260.
                    var index = y * bitmapData.Stride + x * bytesPerPixel;
                    
                    // Format32bppArgb stores each pixel as blue, green, red, alpha in memory, so
                    // offset 3 is alpha. With the default threshold of 128, alpha 100 is replaced
                    // and alpha 200 is kept.
                    var a = pixels[index + 3];
                    if (a < alphaThreshold)
                    {
                        // 设置为透明色并清除alpha通道
                        pixels[index + 0] = transparentColor.B;
                        pixels[index + 1] = transparentColor.G;
                        pixels[index + 2] = transparentColor.R;
                        // Alpha is forced to 255 so the pixel is stored as the exact key color
                        // rather than a blend.
                        pixels[index + 3] = 255;
                    }
                }
            }
            
            // Copies the edited buffer back before UnlockBits commits it to the bitmap.
            Marshal.Copy(pixels, 0, bitmapData.Scan0, byteCount);
        }
        finally
        {
            argbBitmap.UnlockBits(bitmapData);
        }

        return argbBitmap;
    }

    private void OnTsBtnMinClick(object sender, EventArgs e)
    {
        WindowState = FormWindowState.Minimized;
    }

    /// <summary>
    /// Idle closes at once, Downloading asks for confirmation before exiting, Paused exits without
    /// asking, and the remaining states ignore the click.
    /// </summary>
    private void OnTsBtnCloseClick(object sender, EventArgs e)
    {
        switch (_state)
        {
            case InstallerState.Idle:
                ForceClose();
                break;
            case InstallerState.Fetch:
                break;
            case InstallerState.Downloading:
                if (MessageBox.Show(Localization.ExitWhenDownloading, Localization.MsgBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    GoToState(InstallerState.Exit);
                break;
            case InstallerState.Paused:
                GoToState(InstallerState.Exit);
                break;
            case InstallerState.Completed:
                break;
            case InstallerState.Failed:
                break;
            case InstallerState.Exit:
                break;
        }
    }

    private void OnPicBtnBBSClick(object sender, EventArgs e)
    {
        OpenUrl(_channelConfig.ServiceUrl);
    }

    private void OnTsBtnHomeClick(object sender, EventArgs e)
    {
        OpenUrl(_channelConfig.HomeUrl);
    }

    private void OnTsBtnWeiboClick(object sender, EventArgs e)
    {
        OpenUrl(_channelConfig.CommunityUrl);
    }

    private void OnTsBtnServiceClick(object sender, EventArgs e)
    {
        OpenUrl(_channelConfig.ServiceUrl);
    }

    /// <summary>
    /// UseShellExecute lets the shell open the URL with its default handler.
    /// </summary>
    private static void OpenUrl(string url)
    {
        Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
    }

    private void OnBtnSelInstallDirClick(object sender, EventArgs e)
    {
        ShowInstallDirBrowserDialog();
    }

    private void OnTlbInstallDirClick(object sender, EventArgs e)
    {
        ShowInstallDirBrowserDialog();
    }

    private void OnPicBtnStartOrPauseClick(object sender, EventArgs e)
    {
        StartOrPauseInstall();
    }


    /// <summary>
    /// Refreshes progress only while Downloading and not on the tick right after a drag move.
    /// </summary>
    private void OnTick()
    {
        if (_state != InstallerState.Downloading)
            return;
        if (_skipUpdate)
        {
            _skipUpdate = false;
            return;
        }

        // Bar width scales linearly, for example 686 pixels at 37.5 percent gives (int)257.25 =
        // 257; 0 percent leaves it empty.
        picInstallProgress.Size = new Size((int)(_picProgressWidth * _gameFileInstaller.ProgressPercentage / 100.0), picInstallProgress.Size.Height);
        tlbInstallProgress.Text = _gameFileInstaller.ProgressPercentageStr;
        tlbInstallSpeed.Text    = _gameFileInstaller.AverageBytesPerSecondSpeedStr;
        tlbInstallState.Text    = _gameFileInstaller.ProgressStr;
        // Only the three label areas are invalidated instead of the whole form.
        using var rgn = new Region();
        rgn.Union(tlbInstallProgress.Bounds);
        rgn.Union(tlbInstallSpeed.Bounds);
        rgn.Union(tlbInstallState.Bounds);
        Invalidate(rgn);
    }

    /// <summary>
    /// Timer callback on a thread-pool thread; it marshals to the UI thread and ignores any
    /// exception, such as Invoke failing once the form's handle is gone.
    /// </summary>
    private static void OnTick(object? state)
    {
        if (state is not MainForm mainForm)
            return;
        
        try
        {
            mainForm.Invoke(() => { mainForm.OnTick(); });
        }
        catch (Exception)
        {
        }
    }
    
    protected override CreateParams CreateParams
    {
        get
        {
            const int WS_EX_COMPOSITED  = 0x02000000;
            var cp                      = base.CreateParams;
            cp.ExStyle                  |= WS_EX_COMPOSITED; // Enable double buffering at form level
            return cp;
        }
    }

    /// <summary>
    /// The flag must be set before Close so OnMainFormClosing lets this close through; TryInvoke
    /// allows calls from the worker thread.
    /// </summary>
    private void ForceClose()
    {
        _forceClose = true;
        TryInvoke(Close);
    }

    /// <summary>
    /// A user close not requested through ForceClose, such as Alt+F4, is cancelled and handled like
    /// the close button; closes for any other reason pass straight through.
    /// </summary>
    private void OnMainFormClosing(object sender, FormClosingEventArgs e)
    {
        if (e.CloseReason != CloseReason.UserClosing || _forceClose)
            return;
        
        OnTsBtnCloseClick(sender, e);
        e.Cancel = true;
    }
}
