// Stand-in for the publisher's telemetry service, which can't be had here and whose address no
// file names. It writes each installer step, and the exception where there is one, to the
// installer's log instead of posting it.
using System;
using Serilog;

namespace MatInstaller;

public static class SkyEye
{
    public const string BeginFetch = nameof(BeginFetch);
    public const string EndFetch = nameof(EndFetch);
    public const string FetchFailNotEnoughFreeSpace = nameof(FetchFailNotEnoughFreeSpace);
    public const string FetchFailGeneral = nameof(FetchFailGeneral);
    public const string BeginInstall = nameof(BeginInstall);
    public const string EndInstall = nameof(EndInstall);
    public const string InstallFailGeneral = nameof(InstallFailGeneral);
    public const string StartLaunch = nameof(StartLaunch);
    public const string EndLaunch = nameof(EndLaunch);
    public const string LaunchFailGeneral = nameof(LaunchFailGeneral);
    public const string StartRepair = nameof(StartRepair);
    public const string EndRepair = nameof(EndRepair);
    public const string RepairFailGeneral = nameof(RepairFailGeneral);
    public const string SelectInstallDir = nameof(SelectInstallDir);

    public static void PostClientStart(string step, Exception? exception = null)
    {
        Log.Information(exception, "SkyEye {Step}", step);
    }
}
