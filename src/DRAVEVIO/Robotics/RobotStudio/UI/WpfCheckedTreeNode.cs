/*
 * Adds a three-state check box to a tree node and keeps checks consistent across the hierarchy. A
 * definite value set through IsChecked or SetCheckState is pushed down to checked-node children
 * through ParentChecked. Each change also asks the parent to recompute its state from its children
 * through ChildChecked, which gives null when they disagree. The notify flags stop a change from
 * bouncing back the way it came.
 */
using System;
using System.Linq;
using System.Windows;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public class WpfCheckedTreeNode : WpfTreeNode
    {
        public WpfCheckedTreeNode()
            : base()
        {
        }

        public WpfCheckedTreeNode(string text, System.Windows.Media.ImageSource image)
            : base(text, image)
        {
        }

        public WpfCheckedTreeNode(string text, System.Windows.Media.ImageSource image, System.Collections.Generic.IEnumerable<WpfTreeNode> childNodes)
            : base(text, image, childNodes)
        {
        }

        private System.Nullable<bool> _checked = false;

        public System.Nullable<bool> IsChecked
        {
            get { return _checked; }
            // Assigning null acts as a toggle: false becomes true, while true or null becomes
            // false, because a lifted comparison of null with false is false.
            set
            {
                if (!value.HasValue)
                    value = (_checked == false);
                this.SetCheckState(value, _notifyParent, _notifyChildren);
            }
        }

        private bool _checkBoxEnabled = true;

        public bool CheckBoxEnabled
        {
            get { return this._checkBoxEnabled; }
            set
            {
                if (value == this._checkBoxEnabled)
                    return;
                this._checkBoxEnabled = value;
                this.OnPropertyChanged("CheckBoxEnabled");
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value.
        /// </summary>
        private System.Windows.Visibility _checkBoxVisibility;

        public System.Windows.Visibility CheckBoxVisibility
        {
            get { return this._checkBoxVisibility; }
            set
            {
                if (value == this._checkBoxVisibility)
                    return;
                this._checkBoxVisibility = value;
                this.OnPropertyChanged("CheckBoxVisibility");
            }
        }

        private bool _notifyParent = true;

        public bool NotifyParent
        {
            get { return _notifyParent; }
            set
            {
                if (_notifyParent != value)
                {
                    _notifyParent = value;
                    // Changing this flag changes whether this node counts in the parent's
                    // aggregate, so the parent recomputes at once.
                    if (Parent is WpfCheckedTreeNode)
                        ((WpfCheckedTreeNode)Parent).ChildChecked();
                }
            }
        }

        private bool _notifyChildren = true;

        public bool NotifyChildren
        {
            get { return _notifyChildren; }
            set { this._notifyChildren = value; }
        }

        public void SetCheckState(System.Nullable<bool> value, bool notifyParent, bool notifyChildren)
        {
            if (value == _checked)
                return;
            // A handler may cancel a definite value, and the parent is then re-evaluated so it
            // matches the unchanged state. A null (mixed) value ignores cancellation.
            var cancel = OnPropertyChanging("IsChecked", value);
            if (value.HasValue && cancel)
            {
                if (Parent is WpfCheckedTreeNode)
                    ((WpfCheckedTreeNode)Parent).ChildChecked();
                return;
            }
            _checked = value;
            OnPropertyChanged("IsChecked");
            if (notifyParent && Parent is WpfCheckedTreeNode)
                ((WpfCheckedTreeNode)Parent).ChildChecked();
            // Only a definite value is pushed down, so a mixed state leaves each child as it is.
            if (notifyChildren && _checked.HasValue)
            {
                foreach (var child in Children.OfType<WpfCheckedTreeNode>())
                    child.ParentChecked(value.Value);
            }
        }

        protected internal virtual void ChildChecked()
        {
            if (Children.Count == 0)
                return;
            var items = Children.OfType<WpfCheckedTreeNode>()
                .Where(c => c.NotifyParent)
                .Select(c => c.IsChecked)
                .Distinct();
            // Example: children true, true give one distinct value, true. True with false, or true
            // with null, give two, so the result is null. If no child reports to its parent, the
            // count is zero and the result is also null.
            System.Nullable<bool> expected = items.Count() != 1 ? null : items.Single();
            // Children are not notified, otherwise the aggregate would overwrite their individual
            // states; the change keeps climbing if this node notifies its own parent.
            SetCheckState(expected, _notifyParent, false);
        }

        /// <summary>
        /// The parent is not notified, so a value pushed down does not make the parent recompute
        /// from half-updated children.
        /// </summary>
        protected internal virtual void ParentChecked(bool check)
        {
            SetCheckState(check, false, _notifyChildren);
        }
    }
}
