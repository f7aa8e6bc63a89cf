using System.Windows;
using System.Windows.Media;

namespace RobotStudio.API.Internal
{
    /// <summary>
    /// The object behind a group's header row; the row shows its Text in its Foreground.
    /// </summary>
    public class TreeHeader
    {
        public TreeHeader(string text, Brush foreground)
        {
            Text = text;
            // A header without a brush of its own is drawn like any node text.
            Foreground = foreground ?? SystemColors.WindowTextBrush;
        }

        public string Text { get; private set; }

        public Brush Foreground { get; private set; }
    }
}
