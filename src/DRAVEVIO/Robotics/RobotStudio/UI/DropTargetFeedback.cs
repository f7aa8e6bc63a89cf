using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace DRAVEVIO.Robotics.RobotStudio.UI {
    /// <summary>
    /// How the dropped item would be displayed if dropped
    /// </summary>
    public enum DropTargetFeedback { None, CanDrop, InsertAfter }
}
