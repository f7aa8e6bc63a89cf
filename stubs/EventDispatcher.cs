// Stand-in for the host application's command dispatcher. The host can't be had here, so the
// command is written to the trace instead of being run.
using System.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.Environment;

namespace DRAVEVIOInternal.EnvironmentAPI
{
    public static class EventDispatcher
    {
        public static void RaiseExecuteCommandAsync(object button, ExecuteCommandReason reason, object args)
        {
            Trace.WriteLine(string.Format("ExecuteCommand({0}, {1})", button, reason));
        }
    }
}
