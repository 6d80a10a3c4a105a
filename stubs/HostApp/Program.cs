// Stand-in for the game client (MatOnline.exe) and the repair tool (MATRepair.exe), host programs
// that are not rebuilt here. The installer launches one of them when it ends; this one only
// records that it was started, with its name, folder and arguments, in HostApp.log beside itself.
using System;
using System.IO;

var exe = Environment.GetCommandLineArgs()[0];
var line = $"{DateTime.Now:s} {Path.GetFileName(exe)} started in {Environment.CurrentDirectory} {string.Join(" ", args)}";
Console.WriteLine(line);
File.AppendAllText(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(exe))!, "HostApp.log"), line + Environment.NewLine);
