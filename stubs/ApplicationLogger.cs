// Stand-in for the host application's logger: it writes exceptions to the trace.
using System;
using System.Diagnostics;

namespace DRAVEVIO.Robotics.RobotStudio.Diagnostics
{
    public static class ApplicationLogger
    {
        public static void LogException(Exception exception, bool show = true)
        {
            Trace.WriteLine(exception);
        }
    }
}
