/*
 * Asks the URL for remote version info, optionally through a proxy in the third argument, and
 * prints the matching message.
 */
using System;
using System.Net;
using TalraTor;

// Usage: URL CURRENT_VERSION [PROXY]
var info = RemoteVersionChecker.CheckForUpdates(args[0], args.Length > 2 ? new WebProxy(args[2]) : null);
if (info == null)
    Console.WriteLine("The version check failed.");
else if (info.LatestVersion > new Version(args[1]))
    Console.WriteLine(info.MsgNewVersion + " " + info.LatestVersionUrl);
else
    Console.WriteLine(info.MsgUptodate);
