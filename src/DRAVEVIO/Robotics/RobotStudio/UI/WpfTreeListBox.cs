/*
 * A list box whose selection-change handling only passes each event through to the standard list
 * box behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    internal class WpfTreeListBox : ListBox
    {
        protected override void OnSelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }
    }
}
