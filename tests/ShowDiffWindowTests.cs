/*
 * Checks that RobotStudioWindows.ShowDiffWindow returns null while
 * RobotStudioWindowsForwarder.OnShowDiffWindow is unset, and otherwise hands the handler its four
 * texts and diff type and returns the handler's window.
 */
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;
using RobotStudio.API.Internal;
using Xunit;

namespace WpfTreeView.Tests
{
    public class ShowDiffWindowTests
    {
        [Fact]
        public void ShowDiffWindowForwardsToTheHandler()
        {
            Assert.Null(RobotStudioWindows.ShowDiffWindow("l", "left", "r", "right"));
            var window = new DocumentWindow();
            string[] texts = null;
            DiffTextType? type = null;
            RobotStudioWindowsForwarder.OnShowDiffWindow = (lc, lt, rc, rt, t) =>
            {
                texts = new[] { lc, lt, rc, rt };
                type = t;
                return window;
            };
            try
            {
                Assert.Same(window, RobotStudioWindows.ShowDiffWindow("l", "left", "r", "right"));
                Assert.Equal(new[] { "l", "left", "r", "right" }, texts);
                // A call that leaves out the diff type reaches the handler as Rapid.
                Assert.Equal(DiffTextType.Rapid, type);

                RobotStudioWindows.ShowDiffWindow("l", "left", "r", "right", DiffTextType.Xml);
                Assert.Equal(DiffTextType.Xml, type);
            }
            finally
            {
                // The handler is static and shared, so it is cleared even when an assertion fails,
                // and later tests see no handler.
                RobotStudioWindowsForwarder.OnShowDiffWindow = null;
            }
        }
    }
}
