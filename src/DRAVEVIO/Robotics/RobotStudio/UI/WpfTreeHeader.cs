/*
 * Describes a heading for sibling nodes: siblings with equal headers are shown together under one
 * heading row, and groups are ordered by Order and then Text.
 */
using System;
using System.Windows.Media;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public class WpfTreeHeader : IComparable<WpfTreeHeader>
    {
        public WpfTreeHeader(string text, int order = 0, Brush brush = null)
        {
            Text = text;
            Order = order;
            Brush = brush;
        }

        public string Text { get; private set; }
        public int Order { get; private set; }
        public Brush Brush { get; private set; }

        public int CompareTo(WpfTreeHeader other)
        {
            // Order decides first, and Text breaks ties.
            int ret = Order.CompareTo(other.Order);
            if (ret == 0)
                ret = Text.CompareTo(other.Text);
            return ret;
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;
            var hdr = obj as WpfTreeHeader;
            if (hdr == null)
                return false;
            // Brush is ignored, so headers that differ only in brush are equal and group together.
            return object.Equals(Text, hdr.Text) && object.Equals(Order, hdr.Order);
        }

        public override int GetHashCode()
        {
            return Text.GetHashCode() ^ Order.GetHashCode();
        }
    }
}
