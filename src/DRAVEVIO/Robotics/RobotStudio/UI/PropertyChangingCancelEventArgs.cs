/*
 * Property-changing event data that also carries the proposed new value and a Cancel flag,
 * starting false, that a handler can set to veto the change.
 */
using System.ComponentModel;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public class PropertyChangingCancelEventArgs : PropertyChangingEventArgs
    {
        public PropertyChangingCancelEventArgs(string propertyName)
            : base(propertyName)
        {
            Cancel = false;
        }

        public bool Cancel { get; set; }

        public object NewValue { get; set; }
    }
}
