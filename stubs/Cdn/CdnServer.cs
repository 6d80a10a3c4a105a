// Stand-in for the game CDN, which can't be had here. It serves a folder of plain game files the
// way the installer reads them: the file list RepairEntry.xml, each file zlib-compressed under
// MatOnline/{path}/{name}.{md5} and MatOnline/{path}/{name}, and the repair tool's plain bytes.
// It listens on port 80, since the installer's addresses name no port; a hosts line points
// cdn.game.example at this machine.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Cdn;

public sealed class CdnServer : IDisposable
{
    private const string EntryPath = "/repair/RepairEntry/";
    private const string FilesPath = EntryPath + "MatOnline/";
    private const string RepairExePath = FilesPath + "MATRepair.exe/MATRepair.exe.raw";

    private readonly string _root;
    private readonly HttpListener _listener = new();

    public CdnServer(string root, string prefix = "http://*:80/")
    {
        _root = Path.GetFullPath(root);
        _listener.Prefixes.Add(prefix);
    }

    public static void Main(string[] args)
    {
        using var server = new CdnServer(args.Length > 0 ? args[0] : "game");
        server.Start();
        Console.WriteLine("Serving {0} on port 80", server._root);
        Task.Delay(-1).Wait();
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(AcceptLoop);
    }

    public void Dispose()
    {
        _listener.Close();
    }

    private async Task AcceptLoop()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            _ = Task.Run(() => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        try
        {
            var body = Answer(Uri.UnescapeDataString(request.Url.AbsolutePath));
            response.StatusCode = body == null ? 404 : 200;
            Console.WriteLine("{0} {1} {2}", request.HttpMethod, request.RawUrl, response.StatusCode);
            if (body != null)
            {
                response.ContentLength64 = body.Length;
                if (request.HttpMethod != "HEAD")
                {
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("{0} {1} failed: {2}", request.HttpMethod, request.RawUrl, e.Message);
        }
        finally
        {
            try
            {
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }
    }

    private byte[] Answer(string path)
    {
        if (path == EntryPath + "RepairEntry.xml")
        {
            return Encoding.UTF8.GetBytes(FileList());
        }

        if (path == RepairExePath)
        {
            var repairExe = Path.Combine(_root, "MATRepair.exe");
            return File.Exists(repairExe) ? File.ReadAllBytes(repairExe) : null;
        }

        if (!path.StartsWith(FilesPath, StringComparison.Ordinal))
        {
            return null;
        }

        // {relative path}/{name}.{md5} or {relative path}/{name}
        var rest = path.Substring(FilesPath.Length);
        var slash = rest.LastIndexOf('/');
        if (slash <= 0)
        {
            return null;
        }

        var file = LocalPath(rest.Substring(0, slash));
        if (file == null)
        {
            return null;
        }

        var requested = rest.Substring(slash + 1);
        var name = Path.GetFileName(file);
        var plain = File.ReadAllBytes(file);
        return requested == name || requested == name + "." + Md5(plain) ? Compress(plain) : null;
    }

    private string LocalPath(string relativePath)
    {
        var full = Path.GetFullPath(Path.Combine(_root, relativePath));
        return full.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(full)
            ? full
            : null;
    }

    private string FileList()
    {
        var xml = new StringBuilder("<root><filelist>");
        foreach (var file in Directory.GetFiles(_root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
            var plain = File.ReadAllBytes(file);
            var relative = file.Substring(_root.Length + 1).Replace('\\', '/');
            xml.AppendFormat("<file compress_size={0} size={1} md5={2}>{3}</file>",
                Compress(plain).Length, plain.Length, Md5(plain), WebUtility.HtmlEncode(relative));
        }

        return xml.Append("</filelist></root>").ToString();
    }

    private static string Md5(byte[] data)
    {
        using var md5 = MD5.Create();
        return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
    }

    // zlib stream: 2-byte header, deflate data, Adler-32 of the plain data (big-endian)
    private static byte[] Compress(byte[] data)
    {
        using var output = new MemoryStream();
        output.WriteByte(0x78);
        output.WriteByte(0x9C);
        using (var deflate = new DeflateStream(output, CompressionMode.Compress, true))
        {
            deflate.Write(data, 0, data.Length);
        }

        uint a = 1, b = 0;
        foreach (var d in data)
        {
            a = (a + d) % 65521;
            b = (b + a) % 65521;
        }

        var adler = (b << 16) | a;
        output.Write([(byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler], 0, 4);
        return output.ToArray();
    }
}
