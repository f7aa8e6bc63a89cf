/*
 * Adapts a tree of WpfTreeNode objects to the TreeModel base view. GetNodeChildren builds each
 * level on demand: it raises Populate for delay-populated nodes, drops nodes the filter hides,
 * groups siblings under header rows and orders them by the sort settings. When HandleSelection is
 * set, selection, context menus and activation go through the shared Selection service, with each
 * node standing for its Tag object; otherwise the base class handles them. Node property changes
 * are forwarded to model-level events, and changes in the shared selection are posted to the
 * synchronization context so the affected nodes refresh.
 */
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIOInternal.EnvironmentAPI;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    // WpfTreeModel manages a tree of WpfTreeNode objects.
    public class WpfTreeModel : TreeModel, IDisposable
    {
        // constructors
        public WpfTreeModel()
        {
            this.ExpandRootNodes = false;
            _root = new WpfTreeRoot(this);
            // These handlers stay subscribed even while HandleSelection is off, and the handler
            // checks the flag on each event.
            Selection.SelectedObjects.ObjectAdded += new SelectionEventHandler(SelectedObjects_ObjectAddedRemoved);
            Selection.SelectedObjects.ObjectRemoved += new SelectionEventHandler(SelectedObjects_ObjectAddedRemoved);
        }

        // IDisposable
        public virtual void Dispose()
        {
            // The new delegates compare equal to the subscribed ones because they bind the same
            // method on the same instance, so removal works.
            Selection.SelectedObjects.ObjectAdded -= new SelectionEventHandler(SelectedObjects_ObjectAddedRemoved);
            Selection.SelectedObjects.ObjectRemoved -= new SelectionEventHandler(SelectedObjects_ObjectAddedRemoved);
        }

        // properties
        public new WpfTreeRoot Root
        {
            get { return _root; }
        }

        public new bool ExpandRootNodes
        {
            get { return base.ExpandRootNodes; }
            set { base.ExpandRootNodes = value; }
        }

        public bool HandleSelection { get; set; }

        public IEnumerable<WpfTreeNode> SelectedNodes
        {
            // Descendants includes the root itself, which matches only if it is selected.
            get { return _root.Descendants(n => IsNodeSelected(n)); }
        }

        public Predicate<WpfTreeNode> Filter
        {
            get { return _filter; }
            set
            {
                // Refreshes on every assignment, even when the same predicate is set again.
                _filter = value;
                this.Refresh(true);
            }
        }

        public string SortProperty
        {
            get { return _sortProperty; }
            set
            {
                if (value != _sortProperty)
                {
                    _sortProperty = value;
                    this.Refresh(true);
                }
            }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (value != _sortDirection)
                {
                    _sortDirection = value;
                    this.Refresh(true);
                }
            }
        }

        public override IEnumerable<object> GetSelectedObjects()
        {
            // Each globally selected object is mapped to the nodes tagged with it, or kept as
            // itself when no node carries it.
            return HandleSelection ? Selection.SelectedObjects.SelectMany(obj => MapSelectionObject(obj))
                                   : base.GetSelectedObjects();
        }

        // virtuals
        protected internal virtual bool CanSelectObject(object obj)
        {
            // default: allow selection
            return true;
        }

        protected internal virtual object GetSelectionTypeForObject(object obj)
        {
            // default: one selection type per object class; no object has none
            return obj?.GetType().Name;
        }

        protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
        {
            return base.GetDropTargetFeedback(target, draggedObjects, copy);
        }

        protected override void Drop(object target, object[] draggedObjects, bool copy)
        {
            base.Drop(target, draggedObjects, copy);
        }

        // event handlers
        public event Action<WpfTreeNode> Populate;

        public event Action<Point> ShowContextMenu;

        public event PropertyChangingEventHandler NodePropertyChanging;

        public event PropertyChangedEventHandler NodePropertyChanged;

        // TreeModel overrides
        protected override object GetNodeParent(object obj)
        {
            var node = obj as WpfTreeNode;
            if (node == null)
                return null;
            return node.Parent;
        }

        protected override IEnumerable<object> GetNodeChildren(object parent)
        {
            // A null parent asks for the top level, which is the root's children.
            if (parent == null)
                parent = _root;
            var parentNode = (WpfTreeNode)parent;
            // NeedPopulate is cleared before Populate is raised, so a delayed node is filled only
            // on its first request.
            if (parentNode.DelayPopulate && parentNode.NeedPopulate)
            {
                parentNode.NeedPopulate = false;
                OnPopulate(parentNode);
            }
            var list = new List<object>();
            // Groups are ordered through WpfTreeHeader.CompareTo, and the default comparer puts
            // the group without a header, key null, first. Each headed group is preceded by a
            // TreeHeader row.
            foreach (var headerGroup in parentNode.Children.Where(n => IsVisible(n)).GroupBy(n => n.Header).OrderBy(g => g.Key))
            {
                if (headerGroup.Key != null)
                    list.Add(new TreeHeader(headerGroup.Key.Text, headerGroup.Key.Brush));
                // AsIs keeps the collection order inside each header group.
                if (parentNode.Children.DisplayOrder == DisplayOrder.AsIs)
                {
                    list.AddRange(headerGroup);
                    continue;
                }
                List<IEnumerable<WpfTreeNode>> groups = new List<IEnumerable<WpfTreeNode>>();
                // Ordered false before true, so nodes with children come before the leaves.
                if (parentNode.Children.DisplayLeafsLast)
                    groups.AddRange(headerGroup.GroupBy(n => n.Children.Count == 0).OrderBy(g => g.Key));
                else
                    groups.Add(headerGroup);
                foreach (var group in groups)
                {
                    if (parentNode.Children.DisplayOrder == DisplayOrder.Default)
                    {
                        // Sorts by the configured sort property with the natural-order comparer.
                        // Descending reverses the ascending result, so a, b, c become c, b, a.
                        var orderedNodes = group.OrderBy(GetSortString, UIServices.NaturalOrderSorter);
                        // Only Default order follows the sort property and direction. Alphabetical
                        // always sorts by Text ascending.
                        if (_sortDirection == ListSortDirection.Ascending)
                            list.AddRange(orderedNodes);
                        else
                            list.AddRange(orderedNodes.Reverse());
                    }
                    else if (parentNode.Children.DisplayOrder == DisplayOrder.Alphabetical)
                    {
                        list.AddRange(group.OrderBy(k => k.Text, UIServices.NaturalOrderSorter));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Sorts by node Text when the property is unset or is Text, or when the node's runtime
        /// type has no such instance property, public or not. Otherwise it uses the property value
        /// as a string, and a null value gives an empty string.
        /// </summary>
        private string GetSortString(WpfTreeNode node)
        {
            if (string.IsNullOrEmpty(_sortProperty) || _sortProperty == "Text")
                return node.Text;
            var prop = node.GetType().GetProperty(_sortProperty, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (prop == null)
                return node.Text;
            return Convert.ToString(prop.GetValue(node, null));
        }

        /// <summary>
        /// A node stays visible when it matches the filter or when any descendant does, so the path
        /// to every match is kept. The check recurses through the whole subtree of each node that
        /// does not match.
        /// </summary>
        private bool IsVisible(WpfTreeNode node)
        {
            if (_filter == null || _filter(node))
                return true;
            return node.Children.Any(n => IsVisible(n));
        }

        protected override string GetNodeText(object obj)
        {
            return ((WpfTreeNode)obj).Text;
        }

        protected internal override string GetNodeToolTip(object obj)
        {
            var node = obj as WpfTreeNode;
            // Header rows have no tooltip.
            if (node == null)
                return null;
            // An empty tooltip falls back to the node text.
            var toolTip = node.ToolTip;
            if (!string.IsNullOrEmpty(toolTip))
                return toolTip;
            return node.Text;
        }

        protected override Brush GetNodeTextBrush(object obj)
        {
            // A node without its own Foreground uses the base brush.
            return ((WpfTreeNode)obj).Foreground ?? base.GetNodeTextBrush(obj);
        }

        protected override ImageSource GetNodeImage(object obj)
        {
            return ((WpfTreeNode)obj).Image;
        }

        protected internal override bool StartExpanded(object obj)
        {
            var node = (WpfTreeNode)obj;
            return node.StartExpanded;
        }

        protected override bool HasNodeChildren(object parent)
        {
            // An unpopulated delayed node reports that it has children, so it can be expanded
            // before Populate has run.
            var parentNode = parent as WpfTreeNode;
            if (parentNode != null && parentNode.DelayPopulate && parentNode.NeedPopulate)
                return true;
            return base.HasNodeChildren(parent);
        }

        protected internal override void SetNodeText(object obj, string text)
        {
            var node = obj as WpfTreeNode;
            // The rename goes through OnPropertyChanging first, and a handler that cancels keeps
            // the old text.
            if (node != null && !node.OnPropertyChanging("Text", text))
                node.Text = text;
        }

        protected sealed override void OnSelectionStateChanged(object obj, bool scrollIntoView)
        {
            base.OnSelectionStateChanged(obj, scrollIntoView);
            var node = obj as WpfTreeNode;
            // IsSelected has no stored value, so bindings learn of the change only through this
            // notification.
            if (node != null)
                node.OnPropertyChanged("IsSelected");
        }

        protected internal sealed override void OnExpandedChanged(TreeNodeEx parentNode)
        {
            base.OnExpandedChanged(parentNode);
            var node = parentNode.Object as WpfTreeNode;
            if (node != null)
                node.OnPropertyChanged("IsExpanded");
        }

        protected internal sealed override void OnHeaderClicked(GridViewColumn col, int index)
        {
            var gridViewColumn = col as GridViewSortColumn;
            // Column 0 always sorts by Text; other columns sort only when they are
            // GridViewSortColumns.
            if (gridViewColumn != null || index == 0)
            {
                string newProp = index == 0 ? "Text" : gridViewColumn.SortProperty;
                // Clicking the current sort column flips the direction: 1 - Ascending (0) gives
                // Descending (1), and back. A new column starts ascending. Fields are set
                // directly, so the view refreshes only once.
                if (string.Equals(newProp, _sortProperty))
                    _sortDirection = (ListSortDirection)(1 - (int)_sortDirection);
                else
                {
                    _sortProperty = newProp;
                    _sortDirection = ListSortDirection.Ascending;
                }
                Refresh(true);
            }
        }

        protected internal override void ContextMenu(int x, int y)
        {
            if (HandleSelection)
            {
                object[] typeNames = Selection
                    .SelectedObjects.Select(o => GetSelectionTypeForObject(o))
                    .Distinct()
                    .ToArray();
                // The menu is shown only when every selected object has one and the same selection
                // type; an empty or mixed selection shows none.
                if (typeNames.Length != 1)
                    return;
                UIEnvironment.ShowContextMenu(new[] { typeNames[0] }, x, y);
            }
            else if (this.ShowContextMenu != null)
            {
                this.ShowContextMenu(new Point(x, y));
            }
        }

        protected internal override bool IsNodeSelected(object obj)
        {
            if (HandleSelection)
            {
                var node = obj as WpfTreeNode;
                // A node stands for its Tag in the shared selection, so a node without a Tag is
                // never selected.
                if (node != null)
                    obj = node.Tag;
                if (obj == null)
                    return false;
                return Selection.SelectedObjects.Contains(obj);
            }
            return base.IsNodeSelected(obj);
        }

        protected internal override void ClearSelection()
        {
            if (HandleSelection)
                Selection.SelectedObjects.Clear();
            else
                base.ClearSelection();
        }

        protected internal override void SetNodeSelected(object obj, bool selected)
        {
            if (HandleSelection)
            {
                var node = obj as WpfTreeNode;
                if (node != null)
                    obj = node.Tag;
                if (obj == null)
                    return;
                // An object that CanSelectObject rejects is removed instead, even when selection
                // is requested.
                if (selected && CanSelectObject(obj))
                    Selection.SelectedObjects.Add(obj);
                else
                    Selection.SelectedObjects.Remove(obj);
            }
            else
                base.SetNodeSelected(obj, selected);
        }

        protected internal override bool ActivateObject(object obj)
        {
            if (HandleSelection)
            {
                // Activation acts on the single selected object rather than obj. It runs the
                // default button of that type's context menu asynchronously, and returns false
                // when there is no type, no menu or no default button.
                object selectionType = GetSelectionTypeForObject(Selection.SelectedObjects.SingleSelectedObject);
                if (selectionType == null)
                    return false;
                var contextMenu = UIEnvironment.GetContextMenu(selectionType) as CommandBarContextPopup;
                if (contextMenu != null && contextMenu.DefaultButton != null)
                {
                    EventDispatcher.RaiseExecuteCommandAsync(
                        contextMenu.DefaultButton,
                        ExecuteCommandReason.Activate,
                        null);
                    return true;
                }
                return false;
            }
            return base.ActivateObject(obj);
        }

        protected internal sealed override DropTargetFeedback GetDropTargetFeedback(
            object target, IDataObject dataObj, bool copy)
        {
            return base.GetDropTargetFeedback(target, dataObj, copy);
        }

        protected internal sealed override void Drop(
            object target, IDataObject dataObj, bool copy)
        {
            base.Drop(target, dataObj, copy);
        }

        internal protected virtual void OnNodePropertyChanging(WpfTreeNode sender, PropertyChangingCancelEventArgs args)
        {
            // Every attached node forwards its change events here, so one handler on the model
            // sees changes from all of them.
            if (NodePropertyChanging != null)
                NodePropertyChanging(sender, args);
        }

        internal protected virtual void OnNodePropertyChanged(WpfTreeNode sender, PropertyChangedEventArgs args)
        {
            if (NodePropertyChanged != null)
                NodePropertyChanged(sender, args);
        }

        internal protected virtual void OnPopulate(WpfTreeNode parent)
        {
            if (Populate != null)
                Populate(parent);
        }

        IEnumerable<object> MapSelectionObject(object obj)
        {
            // Finds nodes tagged with obj by reference, the root included.
            var treeNodes = Root.Descendants(obj);
            if (treeNodes.Any())
                return treeNodes;
            return new[] { obj };
        }

        private void SelectedObjects_ObjectAddedRemoved(object sender, SelectionEventArgs e)
        {
            if (HandleSelection)
            {
                // Tagged nodes are found at once, while the state updates are posted to the
                // synchronization context. Each node and the raw object are reported as selected
                // unless the reason is Removed.
                var selTreeNodes = this.Root.Descendants(n => n.Tag == e.SelectionObject).ToArray();
                this.SyncContext.Post(state =>
                {
                    foreach (WpfTreeNode node in selTreeNodes)
                        this.OnSelectionStateChanged(node, e.Reason != SelectionReason.Removed);
                    this.OnSelectionStateChanged(e.SelectionObject, e.Reason != SelectionReason.Removed);
                }, null);
            }
        }

        private WpfTreeRoot _root;
        /// <summary>
        /// Defaults to Ascending, the enum's zero value.
        /// </summary>
        private ListSortDirection _sortDirection;
        private string _sortProperty = "Text";
        private Predicate<WpfTreeNode> _filter;
    }
}
