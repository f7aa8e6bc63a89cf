/*
 * Represents one node of a WpfTreeModel and the navigation over the node hierarchy. A node finds
 * its model through the parent chain up to WpfTreeRoot, so a detached node has no model. Such a
 * node keeps its expansion in StartExpanded, reports itself unselected and raises only its own
 * events. Changes to text, foreground, image and header invalidate the matching part of the
 * model's view. Change notifications go to the node's own handlers first and then to the model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RobotStudio.API.Internal;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    // WpfTreeNode objects represent a node in a WpfTreeModel.
    [DebuggerDisplay("Text = {Text}")]
    public class WpfTreeNode : INotifyPropertyChanging, INotifyPropertyChanged
    {
        public static WpfTreeNode FromElement(FrameworkElement element)
        {
            // Maps a WPF element back to its node through its DataContext, and returns null when
            // the element, the data context or the wrapped object does not fit.
            return (element?.DataContext as TreeNodeEx)?.Object as WpfTreeNode;
        }

        private string _text;
        private ImageSource _image;
        private WpfTreeHeader _header;
        private WpfTreeNode _parent;
        private Brush _foreground;
        /// <summary>
        /// Stays set until the model first builds this node's children, and matters only when
        /// DelayPopulate is set.
        /// </summary>
        internal bool NeedPopulate = true;

        // constructors
        public WpfTreeNode()
        {
            Children = new WpfTreeNodeCollection(this);
        }

        public WpfTreeNode(string text, ImageSource image)
            : this()
        {
            Text = text;
            Image = image;
        }

        public WpfTreeNode(string text, ImageSource image, IEnumerable<WpfTreeNode> childNodes)
            : this(text, image)
        {
            Children.AddRange(childNodes);
        }

        // properties
        public WpfTreeNode Parent
        {
            get { return _parent; }
            internal set
            {
                // Walking up from the new parent, itself included, finds this node if the link
                // would close a loop. This also rejects making a node its own parent.
                if (value != null && value.Ancestors(true).Contains(this))
                    throw new ArgumentException("Cyclic relation not allowed");
                _parent = value;
            }
        }

        public WpfTreeNodeCollection Children { get; private set; }

        public bool StartExpanded { get; set; }

        public bool DelayPopulate { get; set; }

        public object Tag { get; set; }

        public string ToolTip { get; set; }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (value == _text)
                    return;
                _text = value;
                OnPropertyChanged("Text");
                InvalidateNode();
            }
        }

        public Brush Foreground
        {
            get
            {
                return _foreground;
            }
            set
            {
                if (value != _foreground)
                {
                    _foreground = value;
                    OnPropertyChanged("Foreground");
                    InvalidateNode();
                }
            }
        }

        public ImageSource Image
        {
            get
            {
                return _image;
            }
            set
            {
                if (value == _image)
                    return;
                _image = value;
                InvalidateNode();
            }
        }

        public WpfTreeHeader Header
        {
            get
            {
                return _header;
            }
            set
            {
                if (_header == value)
                    return;
                _header = value;
                // Headers decide how siblings are grouped, so the parent's child list is rebuilt,
                // not this node alone.
                if (Parent != null)
                    Parent.InvalidateChildren();
            }
        }

        public IEnumerable<WpfTreeNode> Descendants(Predicate<WpfTreeNode> pred)
        {
            return Descendants<WpfTreeNode>(pred);
        }

        /// <summary>
        /// The traversal is lazy and breadth-first and starts with this node itself. Nodes that are
        /// not T are skipped, but their children are still searched. Children are read as they
        /// stand, and Populate is not raised.
        /// </summary>
        public IEnumerable<T> Descendants<T>(Predicate<T> pred) where T : WpfTreeNode
        {
            // breadth-first search
            var q = new Queue<WpfTreeNode>();
            q.Enqueue(this);
            while (q.Count > 0)
            {
                WpfTreeNode cur = q.Dequeue();
                var node = cur as T;
                if (node != null && pred(node))
                    yield return node;
                foreach (WpfTreeNode child in cur.Children)
                    q.Enqueue(child);
            }
        }

        public IEnumerable<WpfTreeNode> Descendants()
        {
            return Descendants<WpfTreeNode>();
        }

        public IEnumerable<T> Descendants<T>() where T : WpfTreeNode
        {
            return Descendants<T>(n => true);
        }

        public IEnumerable<WpfTreeNode> Descendants(object tag)
        {
            // Tags are compared with the object == operator, which is by reference, so a boxed
            // value tag matches only the same box.
            return Descendants(n => n.Tag == tag);
        }

        public IEnumerable<T> Descendants<T>(object tag) where T : WpfTreeNode
        {
            return Descendants<T>(n => n.Tag == tag);
        }

        public IEnumerable<WpfTreeNode> Ancestors(bool includeSelf)
        {
            if (includeSelf)
                yield return this;
            WpfTreeNode p = Parent;
            while (p != null)
            {
                yield return p;
                p = p.Parent;
            }
        }

        public bool IsExpanded
        {
            get
            {
                var model = Model;
                if (model == null)
                    return StartExpanded;
                return model.IsNodeExpanded(this);
            }
            set
            {
                var model = Model;
                // When there is no model, or the model does not take the value, the value is kept
                // in StartExpanded.
                if (model == null || !model.SetNodeExpanded(this, value))
                    StartExpanded = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                var model = Model;
                if (model == null)
                    return false;
                return model.IsNodeSelected(this);
            }
            set
            {
                var model = Model;
                if (model != null)
                {
                    model.SetNodeSelected(this, value);
                    // Selecting a node also asks the model to scroll it into view.
                    if (value)
                        model.ScrollIntoView = this;
                }
            }
        }

        public void Remove()
        {
            // remove assumes identity through references
            if (Parent != null)
                Parent.Children.Remove(this);
        }

        // events
        public event PropertyChangingEventHandler PropertyChanging;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The node's handlers and the model share one arguments object, so any of them can cancel.
        /// Returns true when the change was cancelled.
        /// </summary>
        internal protected bool OnPropertyChanging(string property, object newValue)
        {
            var e = new PropertyChangingCancelEventArgs(property) { NewValue = newValue };
            if (PropertyChanging != null)
                PropertyChanging(this, e);
            if (Model != null)
                Model.OnNodePropertyChanging(this, e);
            return e.Cancel;
        }

        internal protected void OnPropertyChanged(string property)
        {
            var e = new PropertyChangedEventArgs(property);
            if (PropertyChanged != null)
                PropertyChanged(this, e);
            if (Model != null)
                Model.OnNodePropertyChanged(this, e);
        }

        // overridable
        protected virtual WpfTreeModel Model
        {
            get
            {
                if (Parent == null)
                    return null;
                // The model is looked up recursively on each call, up to the root, which overrides
                // this with its stored model.
                return Parent.Model;
            }
        }

        // internals
        internal void InvalidateChildren()
        {
            var model = Model;
            if (model != null)
                model.InvalidateNodeChildren(this is WpfTreeRoot ? null : this);
        }

        internal void InvalidateNode()
        {
            var model = Model;
            if (model != null)
                model.InvalidateNode(this);
        }
    }

    // WpfTreeRoot is the root object of the WpfTreeModel object hierarchy.
    public class WpfTreeRoot : WpfTreeNode
    {
        /// <summary>
        /// The model that created this root, where every node's Model lookup ends.
        /// </summary>
        WpfTreeModel _model;

        /// <summary>
        /// Internal, so only the model creates roots.
        /// </summary>
        internal WpfTreeRoot(WpfTreeModel model)
        {
            _model = model;
        }

        protected override WpfTreeModel Model
        {
            get { return _model; }
        }
    }
}
