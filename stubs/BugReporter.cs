// Stand-in for the host application's crash reporter (WELNEVEL.LORRAVEX.BugReporter), which sends
// reports to an issue tracker. No tracker is reachable here: the report it would send, without the
// password, is written to a file in the temp folder.
using System;
using System.IO;

namespace WELNEVEL.LORRAVEX.BugReporter
{
    public static class Reporter
    {
        public static void SendReport(string uri, string projectIdentifier, string reporter, string password,
            string licenseCode, string message, string attachedFile, bool isCrash)
        {
            var report = string.Join(Environment.NewLine, "Tracker: " + uri, "Project: " + projectIdentifier, "Reporter: " + reporter,
                "Licence: " + licenseCode, "Crash: " + isCrash, "Message: " + message, "File: " + attachedFile);
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "lorravex-report-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt"), report);
        }
    }
}
