/*
 * Exception that carries a disk's free space and the required install and temp sizes, all as
 * strings, alongside its message.
 */
using System;

namespace MatInstaller;

public class NotEnoughFreeSpaceException : Exception
{
    public readonly string DiskSizeRequest;
    public readonly string DiskTempSizeRequest;
    public readonly string FreeSpace;

    public NotEnoughFreeSpaceException(string message, string freeSpace, string diskSizeRequest,
        string diskTempSizeRequest) : base(message)
    {
        FreeSpace = freeSpace;
        DiskSizeRequest = diskSizeRequest;
        DiskTempSizeRequest = diskTempSizeRequest;
    }
}
