/*
 * Reads the installer's three link settings from a JSON channel file, looking first in the
 * assembly's embedded resources and then in a channel folder beside the executable. It returns
 * built-in defaults when nothing is found or anything fails. LoadFromEmbedded owns parsing and
 * error handling, while OpenChannelConfigStream only locates the source.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace MatInstaller;

public sealed class ChannelConfig
{
    /// <summary>
    /// These initializers stay in place for any property the JSON omits, and they are the whole
    /// result when loading falls back.
    /// </summary>
    public string HomeUrl { get; set; } = "http://www.game.example/";
    public string ServiceUrl { get; set; } = "https://social.example/GamePage";
    public string CommunityUrl { get; set; } = "https://social.example/groups/gamecommunity";

    public static ChannelConfig LoadFromEmbedded()
    {
        try
        {
            using var stream = OpenChannelConfigStream();
            if (stream == null)
            {
                return new ChannelConfig();
            }

            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            // Property names match regardless of case, and a JSON literal null deserializes to
            // null, which is replaced with defaults.
            return JsonSerializer.Deserialize<ChannelConfig>(json, options) ?? new ChannelConfig();
        }
        catch
        {
            return new ChannelConfig();
        }
    }

    private static Stream? OpenChannelConfigStream()
    {
        var assembly = Assembly.GetExecutingAssembly();

        // Prefer explicit logical name.
        var stream = assembly.GetManifestResourceStream("channel.json");
        if (stream != null)
        {
            return stream;
        }

        // Falls back to the first listed resource whose name ends with channel.json, ignoring
        // case, so a namespace-prefixed resource name still matches.
        var logicalResource = assembly.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith("channel.json", StringComparison.OrdinalIgnoreCase));
        if (logicalResource != null)
        {
            return assembly.GetManifestResourceStream(logicalResource);
        }

        var channelDir = Path.Combine(AppContext.BaseDirectory, "channel");
        if (!Directory.Exists(channelDir))
        {
            return null;
        }

        // With several channel-*.json files, the first in case-insensitive order wins, so
        // channel-a.json is taken before channel-b.json.
        var fallback = Directory.EnumerateFiles(channelDir, "channel-*.json")
            .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
            .FirstOrDefault();
        if (fallback == null)
        {
            return null;
        }

        return File.OpenRead(fallback);
    }
}
