using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudio.UI 
{
    /// <summary>
    /// Enables forwarding to internal RobotStudio functionality
    /// </summary>
    public static class RobotStudioWindows
    {
        /// <summary>
        /// Shows a diff window comparing two Rapid codes.
        /// </summary>
        /// <param name="leftCaption">Caption in the left pane.</param>
        /// <param name="leftText">Text to display in the left pane.</param>
        /// <param name="rightCaption">Caption in the right pane.</param>
        /// <param name="rightText">Text to display in the right pane.</param>
        public static DocumentWindow ShowDiffWindow(string leftCaption, string leftText, string rightCaption, string rightText)
        {
            return ShowDiffWindow(leftCaption, leftText, rightCaption, rightText, DiffTextType.Rapid);
        }

        /// <summary>
        /// Shows a diff window comparing two texts.
        /// </summary>
        /// <param name="leftCaption">Caption in the left pane.</param>
        /// <param name="leftText">Text to display in the left pane.</param>
        /// <param name="rightCaption">Caption in the right pane.</param>
        /// <param name="rightText">Text to display in the right pane.</param>
        /// <param name="textType">Text type for the diff window to assume.</param>
        public static DocumentWindow ShowDiffWindow(string leftCaption, string leftText, string rightCaption, string rightText, DiffTextType textType)
        {
            var forwarder = global::RobotStudio.API.Internal.RobotStudioWindowsForwarder.OnShowDiffWindow;
            // Returns null rather than throwing when no host has registered a handler.
            if (forwarder == null)
                return null;
            else
                return forwarder(leftCaption, leftText, rightCaption, rightText, textType);
        }

    }
}
