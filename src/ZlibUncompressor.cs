/*
 * Inflates a zlib-wrapped file into a new file. The two-byte header is checked by hand, then the
 * rest of the stream goes through DeflateStream, which reads raw deflate data.
 */
using System.IO.Compression;

namespace MatInstaller;

public static class ZlibUncompressor
{
    // 解压 zlib 数据流: 2 字节头 + deflate 数据 + Adler-32 校验
    public static async Task Uncompress(string sourcePath, string targetPath)
    {
        using var source = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, true);

        var header = new byte[2];
        var headerLength = await source.ReadAsync(header, 0, header.Length);
        // The header passes when the low nibble of the first byte is 8 (deflate) and both bytes,
        // read as one big-endian number, divide by 31. For example, 0x78 0x9C gives 30876 = 31 ×
        // 996. A file shorter than two bytes fails here.
        if (headerLength != header.Length || (header[0] & 0x0F) != 8 || ((header[0] << 8) | header[1]) % 31 != 0)
        {
            throw new InvalidDataException("Not a zlib stream: " + sourcePath);
        }

        using var inflater = new DeflateStream(source, CompressionMode.Decompress);
        using var target = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.None, 81920, true);
        await inflater.CopyToAsync(target);
    }
}
