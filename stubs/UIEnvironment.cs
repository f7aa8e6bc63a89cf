// Stand-in for the host application's user interface API. The host loads this library and can't be
// had here, so this stand-in has no menus and no main window; only the members this library calls
// are here.
using System;
using System.Diagnostics;

namespace DRAVEVIO.Robotics.RobotStudio.Environment
{
    public static class UIEnvironment
    {
        static UIEnvironment()
        {
            MainWindow = new MainWindow();
        }

        public static MainWindow MainWindow { get; private set; }

        /// <summary>
        /// The stand-in host has no menus: it writes a trace line instead of showing one.
        /// </summary>
        public static void ShowContextMenu(object[] selectionTypes, int x, int y)
        {
            Trace.WriteLine(string.Format("ShowContextMenu({0}) at {1},{2}", string.Join(", ", selectionTypes), x, y));
        }

        /// <summary>
        /// The stand-in host has no menus, so no selection type has one.
        /// </summary>
        public static object GetContextMenu(object selectionType)
        {
            return null;
        }
    }

    /// <summary>
    /// The host's main window; the stand-in host has none, so its handle is zero.
    /// </summary>
    public class MainWindow
    {
        public IntPtr Handle
        {
            get { return IntPtr.Zero; }
        }
    }

    public class CommandBarContextPopup
    {
        /// <summary>
        /// The command run when an object of the menu's selection type is activated.
        /// </summary>
        public object DefaultButton { get; set; }
    }

    /// <summary>
    /// A document window of the host, such as the one that shows a diff.
    /// </summary>
    public class DocumentWindow
    {
    }

    public enum ExecuteCommandReason
    {
        Activate
    }
}
