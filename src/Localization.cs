/*
 * Holds the installer's user-facing Vietnamese messages and its fixed file and folder names, as
 * constants plus two methods that fill in an install path or the sizes from a
 * NotEnoughFreeSpaceException.
 */
namespace MatInstaller;

public static class Localization
{
    /// <summary>
    /// Puts the path in quotes inside a question about resuming an unfinished download there.
    /// </summary>
    public static string ContinueUnfinishedInstallation(string installDir) =>
        $"\"{installDir}\" dường như có bản tải xuống chưa hoàn tất, bạn có muốn tiếp tục không?";

    /// <summary>
    /// Reads the two formatted size strings that Initializer stores in the exception: the total
    /// needed, and the temp reserve it includes.
    /// </summary>
    public static string NotEnoughFreeSpace(NotEnoughFreeSpaceException e) =>
        $"Không đủ dung lượng đĩa.\nLần cài đặt này cần {e.DiskSizeRequest} dung lượng trống (bao gồm {e.DiskTempSizeRequest} dung lượng tạm), vui lòng đổi sang đĩa hoặc đường dẫn có đủ dung lượng rồi thử lại.";

    public const string FormText = "Trình cài đặt Mật Lệnh";
    public const string MsgBoxTitle = "Thông báo";
    public const string FetchFileListTip = "Đang lấy danh sách tệp, vui lòng chờ...";
    public const string ExitWhenDownloading = "Đang tải xuống, bạn có muốn tạm dừng và thoát không?";
    /// <summary>
    /// Used as a file name. StartInstall creates an empty file with this name in the install
    /// directory and deletes it only after a finished, uncancelled install, so it must stay valid
    /// as a path.
    /// </summary>
    public const string TipFileName = "Đang cài đặt tệp trò chơi, vui lòng chờ";
    public const string InstallDirNotEmpty = "Vui lòng chọn lại một thư mục trống hoặc tạo thư mục mới để tiến hành cài đặt";
    public const string ExitingTip = "Đang lưu dữ liệu, chương trình sẽ thoát sau khi lưu xong, vui lòng chờ...";
    public const string FetchFailed = "Không thể lấy danh sách tệp, vui lòng kiểm tra mạng rồi thử lại.";
    public const string InstallFailed = "Cài đặt thất bại, vui lòng kiểm tra mạng và dung lượng đĩa rồi thử lại.";
    public const string NeedRepair = "Một số tệp cài đặt thất bại, sắp khởi chạy công cụ sửa chữa.";
    public const string RepairFailed = "Khởi chạy công cụ sửa chữa thất bại, vui lòng thử chạy MATRepair thủ công hoặc cài đặt lại.";
    /// <summary>
    /// The 30 GB figure is fixed text and does not track the space check in Initializer.
    /// </summary>
    public const string UnhandledException = "Cài đặt không thành công, vui lòng kiểm tra lại theo các bước sau:\n1. Kiểm tra dung lượng ổ đĩa trống >30 GB\n2. Kiểm tra kết nối mạng\n3. Khởi động lại trình cài đặt\n4. Nếu vẫn gặp vấn đề vui lòng liên hệ đội ngũ CSKH qua nút trên Downloader";
    public const string DownloadRepair = "Đang thử khôi phục công cụ sửa chữa, vui lòng chờ...";
    public const string DefaultInstallDirName = "MATOnline";
    public const string GameBinExe = "MatOnline.exe";
    /// <summary>
    /// Also the name of the extra entry that ParseFileList adds.
    /// </summary>
    public const string GameRepairExe = "MATRepair.exe";
    public const string ShortcutName = "Mật Lệnh";
    public const string AlreadyRunning = "Đã có trình cài đặt đang chạy";
}
