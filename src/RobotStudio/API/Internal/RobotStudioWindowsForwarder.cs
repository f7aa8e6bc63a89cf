/*
 * Settable hook that RobotStudioWindows.ShowDiffWindow calls to open a diff window; while it is
 * null, ShowDiffWindow returns null.
 */
using System;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace RobotStudio.API.Internal
{
    public static class RobotStudioWindowsForwarder
    {
        public static Func<string, string, string, string, DiffTextType, DocumentWindow> OnShowDiffWindow { get; set; }
    }
}
