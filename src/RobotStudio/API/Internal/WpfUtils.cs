/*
 * Static WPF helpers: searching the visual tree upward and downward, making GridView columns of a
 * ListView follow their content width, setting a window's Win32 owner, removing the minimize and
 * maximize buttons through the window style, converting an element's desired size to device
 * pixels, and listing the selected TreeNodeEx rows of a WpfTreeView. The owner and button helpers
 * work on the window's HWND through WindowInteropHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace RobotStudio.API.Internal
{
    public static class WpfUtils
    {
        /// <summary>
        /// Win32 index of the window style for GetWindowLong and SetWindowLong, followed by the
        /// style bits for the maximize and minimize buttons.
        /// </summary>
        const int GWL_STYLE = -16;
        const int WS_MAXIMIZEBOX = 0x10000;
        const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("User32.dll", EntryPoint = "GetWindowLong")]
        static extern int GetWindowLongPtr(IntPtr hWnd, int nIndex);

        [DllImport("User32.dll", EntryPoint = "SetWindowLong")]
        static extern int SetWindowLongPtr(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Tests the element itself first, then its visual ancestors; the walk ends at the first
        /// parent that is not a UIElement.
        /// </summary>
        public static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            var current = element;
            while (current != null)
            {
                var found = current as T;
                if (found != null)
                    return found;
                current = VisualTreeHelper.GetParent(current) as UIElement;
            }
            return null;
        }

        public static T FindVisualChild<T>(DependencyObject element) where T : DependencyObject
        {
            return FindVisualChild<T>(element, (t) => true);
        }

        /// <summary>
        /// Depth-first, pre-order search below element, which is not tested itself; the first match
        /// in that order wins, and null is returned when nothing matches or element is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject element, Func<T, bool> filter) where T : DependencyObject
        {
            if (element == null)
                return null;
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int index = 0; index < count; index++)
            {
                var child = VisualTreeHelper.GetChild(element, index);
                if (child is T && filter((T)child))
                    return (T)child;
                var result = FindVisualChild<T>(child, filter);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// The ListView's View must be a GridView. Columns bound through DisplayMemberBinding raise
        /// TargetUpdated when their values change; the event bubbles up to the ListView and resizes
        /// all columns. Each call adds another handler.
        /// </summary>
        public static void AutoSizeListViewColumns(ListView listView)
        {
            foreach (var column in ((GridView)listView.View).Columns)
            {
                var binding = column.DisplayMemberBinding as Binding;
                if (binding != null)
                    binding.NotifyOnTargetUpdated = true;
            }
            listView.TargetUpdated += (s, e) => ResizeListViewColumns(listView);
        }

        /// <summary>
        /// Width NaN means size to content, and assigning NaN to a column that is already NaN is no
        /// change, so the width is set to 1 first to force a new measure. Columns with a fixed
        /// width are switched to auto width as well.
        /// </summary>
        public static void ResizeListViewColumns(ListView listView)
        {
            foreach (var column in ((GridView)listView.View).Columns)
            {
                if (double.IsNaN(column.Width))
                    column.Width = 1;
                column.Width = double.NaN;
            }
        }

        /// <summary>
        /// Without an owner, the main window (UIEnvironment.MainWindow) becomes the owner.
        /// </summary>
        public static void SetOwner(this Window wnd, IWin32Window owner = null)
        {
            var helper = new WindowInteropHelper(wnd);
            helper.Owner = owner != null ? owner.Handle : UIEnvironment.MainWindow.Handle;
        }

        /// <summary>
        /// Uses the HWND that hosts owner; if owner is not in an HwndSource, the main window is
        /// used instead.
        /// </summary>
        public static void SetOwner(this Window wnd, DependencyObject owner)
        {
            var helper = new WindowInteropHelper(wnd);
            var source = PresentationSource.FromDependencyObject(owner) as HwndSource;
            helper.Owner = source != null ? source.Handle : UIEnvironment.MainWindow.Handle;
        }

        /// <summary>
        /// The HWND must already exist, because WindowInteropHelper.Handle is IntPtr.Zero before
        /// the window is created. The chosen style bits are cleared and the style is written back.
        /// </summary>
        public static void DisableButtons(this Window window, bool disableMaximize = true, bool disableMinimize = true)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            int style = GetWindowLongPtr(hwnd, GWL_STYLE);
            if (disableMaximize)
                style &= ~WS_MAXIMIZEBOX;
            if (disableMinimize)
                style &= ~WS_MINIMIZEBOX;
            SetWindowLongPtr(hwnd, GWL_STYLE, style);
        }

        /// <summary>
        /// Converts DesiredSize from device-independent units to device pixels with the
        /// presentation source's transform; an element that is not shown gets a temporary
        /// HwndSource, disposed right after. An unmeasured element is first measured with unlimited
        /// space. Example: 100 x 50 at a 1.5 scale gives 150 x 75; transforming a Vector ignores
        /// any translation.
        /// </summary>
        public static Size GetPixelSize(UIElement element)
        {
            Matrix transform;
            var source = PresentationSource.FromVisual(element);
            if (source != null)
            {
                transform = source.CompositionTarget.TransformToDevice;
            }
            else
            {
                using (var hwndSource = new HwndSource(new HwndSourceParameters()))
                {
                    transform = hwndSource.CompositionTarget.TransformToDevice;
                }
            }
            if (element.DesiredSize == default(Size))
                element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return (Size)transform.Transform((Vector)element.DesiredSize);
        }

        /// <summary>
        /// Lazily filters the ListBox's SelectedItems down to TreeNodeEx rows and skips anything
        /// else.
        /// </summary>
        public static IEnumerable<TreeNodeEx> GetSelectedNodes(this WpfTreeView treeView)
        {
            return treeView.ListBox.SelectedItems.OfType<TreeNodeEx>();
        }
    }
}
