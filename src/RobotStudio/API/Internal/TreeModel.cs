/*
 * Turns an object hierarchy supplied by a subclass into a flat list of TreeNodeEx rows for a view
 * to bind to. _expandedNodes holds the visible rows in depth-first order, and a row's children are
 * the rows right after it with a larger Indent. _objToNode maps each object to every row showing
 * it, because one object may appear in several places. Expanding a row inserts its child rows and
 * collapsing removes them, while selection is kept per object in _selection, so all rows of an
 * object share it. Invalidations are collected per object and applied in one callback posted to
 * the SynchronizationContext captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using System.Security.Principal;
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using DRAVEVIO.Robotics.RobotStudio.UI;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio;


namespace RobotStudio.API.Internal
{
   /// <summary>
   /// Subclasses supply parent, children, text and image; the virtual hooks below default to plain,
   /// visible, uncut rows.
   /// </summary>
   public abstract class TreeModel
{
    /// <summary>
    /// Invisible parent of the top-level rows; it is never put into _expandedNodes, so its index
    /// there is -1 and its children are inserted from index 0.
    /// </summary>
    private TreeRoot _root;
    private TreeNodeEx _editingNode;
    private TreeNodeEx _curDropTarget;

    /// <summary>
    /// Field initializers have already created the maps when TreeRoot is built here; the root is
    /// not expanded until Refresh, so no rows exist before the first Refresh call.
    /// </summary>
    protected TreeModel()
    {
        _root = new TreeRoot(this);
        ExpandRootNodes = true;
        InternalSelectionUpdatesEnabled = true;
        // Captures the creating thread's context; every later Post from InvalidateNode,
        // InvalidateNodeChildren and TreeNodeEx.PropertyChanged goes through it.
        SyncContext = SynchronizationContext.Current;
    }

    internal TreeRoot Root
    {
        get { return _root; }
    }

    public SynchronizationContext SyncContext { get; private set; }

    /// <summary>
    /// Switched off while OnInvalidateNodeChildren rebuilds rows and switched back on afterwards.
    /// </summary>
    internal bool InternalSelectionUpdatesEnabled { get; set; }

    /// <summary>
    /// When true, top-level rows always count as expanded and show no expander (see
    /// TreeNodeEx.ForceExpand).
    /// </summary>
    public bool ExpandRootNodes { get; set; }

    public ObservableCollection<TreeNodeEx> ExpandedNodes
    {
        get { return _expandedNodes; }
    }

    /// <summary>
    /// Set by OnSelectionStateChanged to an object that was selected with scrollIntoView true.
    /// </summary>
    internal object ScrollIntoView { get; set; }

    internal TreeNodeEx EditingNode
    {
        get { return _editingNode; }
        set
        {
            // Entering edit mode first deselects every other object; each SetNodeSelected reaches
            // OnSelectionStateChanged, which assigns EditingNode = null, so that nested call
            // clears the old row and raises its IsEditing before lastNode is read.
            if (value != null)
                foreach (var sel in _selection.ToArray())
                    if (sel != value.Object)
                        SetNodeSelected(sel, false);
            var lastNode = _editingNode;
            _editingNode = value;
            // IsEditing is raised on both the previous and the new row because
            // TreeNodeEx.IsEditing compares each row against this property.
            if (lastNode != null)
                lastNode.RaisePropertyChanged("IsEditing");
            if (_editingNode != null)
                _editingNode.RaisePropertyChanged("IsEditing");
        }
    }

    internal TreeNodeEx CurrentDropTarget
    {
        get
        {
            return _curDropTarget;
        }
        // Both the old and the new row raise IsDropTarget, since each row's getter compares itself
        // with this value.
        set
        {
            var lastNode = _curDropTarget;
            _curDropTarget = value;
            if (lastNode != null)
                lastNode.RaisePropertyChanged("IsDropTarget");
            if (_curDropTarget != null)
                _curDropTarget.RaisePropertyChanged("IsDropTarget");
        }
    }

    /// <summary>
    /// Discards every row and rebuilds the top level by expanding the root. With keepExpanded, the
    /// objects of expanded rows are remembered first and re-expanded afterwards; because
    /// _expandedNodes is in depth-first order, a parent is re-expanded before its descendants, so
    /// their new rows already exist when they are reached. Objects that no longer have a row are
    /// skipped.
    /// </summary>
    protected internal void Refresh(bool keepExpanded = true)
    {
        List<object> expanded = null;
        if (keepExpanded)
            expanded = _expandedNodes.Where(n => n.IsExpanded).Select(n => n.Object).ToList();
        _root = new TreeRoot(this);
        _objToNode.Clear();
        _expandedNodes.Clear();
        // Selection, editing row and drop target are dropped without raising any change
        // notifications.
        _selection.Clear();
        _editingNode = null;
        _curDropTarget = null;
        _pendingInvalidateNodeChildren.Clear();
        _pendingInvalidateNode.Clear();
        // Setting IsExpanded calls OnExpandedChanged, which fills rows from index 0; child rows
        // whose StartExpanded returns true are filled recursively as well.
        _root.IsExpanded = true;

        if (keepExpanded)
        {
            foreach (object obj in expanded)
            {
                List<TreeNodeEx> nodes;
                if (_objToNode.TryGetValue(obj, out nodes))
                    nodes.ForEach((node) => { node.IsExpanded = true; });
            }
        }
    }

    /// <summary>
    /// Object to all of its rows; an entry exists only while at least one row exists, so
    /// ContainsKey tells whether the object has a row in _expandedNodes.
    /// </summary>
    protected Dictionary<object, List<TreeNodeEx>> _objToNode = new Dictionary<object, List<TreeNodeEx>>();
    /// <summary>
    /// Visible rows in depth-first order; AddChildren and RemoveChildren keep each row's
    /// descendants directly after it.
    /// </summary>
    ObservableCollection<TreeNodeEx> _expandedNodes = new ObservableCollection<TreeNodeEx>();
    /// <summary>
    /// Holds objects rather than rows, so selection survives UpdateChildren rebuilding the rows.
    /// </summary>
    HashSet<object> _selection = new HashSet<object>();
    /// <summary>
    /// Objects waiting for the next OnInvalidateNode; a non-empty set means a callback has already
    /// been posted.
    /// </summary>
    HashSet<object> _pendingInvalidateNode = new HashSet<object>();
    /// <summary>
    /// Objects waiting for the next OnInvalidateNodeChildren; a null entry stands for the root.
    /// </summary>
    HashSet<object> _pendingInvalidateNodeChildren = new HashSet<object>();

    protected internal virtual string GetNodeToolTip(object obj) { return null; }
    protected virtual FontWeight GetNodeFontWeight(object obj) { return FontWeights.Normal; }
    protected virtual bool GetNodeIsCut(object obj) { return false; }
    protected internal virtual bool StartExpanded(object obj) { return false; }
    protected virtual System.Windows.Media.Brush GetNodeTextBrush(object obj) { return SystemColors.WindowTextBrush; }
    protected virtual Visibility GetNodeVisibility(object obj) { return Visibility.Visible; }
    protected virtual double GetNodeImageOpacity(object obj) { return 1.0; }
    /// <summary>
    /// The default enumerates GetNodeChildren just to test for an element; it runs for every
    /// created row and for each collapsed row in UpdateChildren.
    /// </summary>
    protected virtual bool HasNodeChildren(object parent) { return GetNodeChildren(parent).Any(); }

    /// <summary>
    /// Returns the internal set itself, so the sequence reflects later changes, and changing the
    /// selection while enumerating it throws.
    /// </summary>
    public virtual IEnumerable<object> GetSelectedObjects()
    {
        return _selection;
    }

    protected internal virtual bool IsNodeSelected(object obj) {
        return _selection.Contains(obj);
    }

    /// <summary>
    /// The HashSet makes repeated selects or deselects harmless, but the notification is raised
    /// every time, with scrollIntoView false.
    /// </summary>
    protected internal virtual void SetNodeSelected(object obj, bool selected) {
        if (selected)
        {
            _selection.Add(obj);
        }
        else
        {
            _selection.Remove(obj);
        }
        OnSelectionStateChanged(obj, false);
    }

    protected internal virtual void ClearSelection() {
        // Iterates a snapshot because SetNodeSelected removes items from _selection during the
        // loop.
        foreach (object obj in _selection.ToArray())
            SetNodeSelected(obj, false);
    }

    /// <summary>
    /// Rows of the object re-read IsSelected. If the object has no row and is now selected,
    /// MakeVisible expands its ancestors so rows are created, and those rows read IsSelected from
    /// the model. Any text edit is ended, and with scrollIntoView the object is stored in
    /// ScrollIntoView.
    /// </summary>
    protected virtual void OnSelectionStateChanged(object obj, bool scrollIntoView)
    {
        bool selected = IsNodeSelected(obj);
        List<TreeNodeEx> nodes;
        if (_objToNode.TryGetValue(obj, out nodes))
            nodes.ForEach((node) => node.RaisePropertyChanged("IsSelected"));
        else if (selected)
            MakeVisible(obj);
        EditingNode = null;
        if (selected && scrollIntoView)
            ScrollIntoView = obj;
    }

    /// <summary>
    /// Walks up with GetNodeParent until it reaches a parent that has rows, or a null parent, then
    /// expands on the way back down; obj itself stays collapsed. Example: C under B under A, with
    /// only A shown: MakeVisible(C) recurses into MakeVisible(B), which expands A's rows and so
    /// creates B's rows; back in the outer call, B now has rows and is expanded, which creates C's
    /// rows.
    /// </summary>
    private void MakeVisible(object obj)
    {
        var parent = GetNodeParent(obj);
        if (parent == null)
            return;
        if (!_objToNode.ContainsKey(parent))
            MakeVisible(parent);
        List<TreeNodeEx> nodes;
        if (_objToNode.TryGetValue(parent, out nodes))
            nodes.ForEach((node) => node.IsExpanded = true);
    }

    /// <summary>
    /// Queues obj for a display refresh and posts OnInvalidateNode only for the first object added
    /// since the last flush, so many calls collapse into one callback and a repeated object is
    /// refreshed once. Returns whether obj currently has a row.
    /// </summary>
    protected internal bool InvalidateNode(object obj)
    {
        bool first = !_pendingInvalidateNode.Any();
        _pendingInvalidateNode.Add(obj);
        if (first)
            SyncContext.Post(OnInvalidateNode, null);
        return _objToNode.ContainsKey(obj);
    }

    private void OnInvalidateNode(object state)
    {
        try
        {
            // Swapping in a fresh set before the loop means invalidations made during the callback
            // start a new batch and post again.
            var invalidateList = _pendingInvalidateNode;
            _pendingInvalidateNode = new HashSet<object>();
            foreach (var obj in invalidateList)
            {
                List<TreeNodeEx> nodes;
                if (_objToNode.TryGetValue(obj, out nodes))
                    nodes.ForEach(
                    (node) =>
                    {
                        // Header rows keep the text and brush taken from their TreeHeader.
                        if (!node.IsHeader)
                        {
                            node.Text = GetNodeText(node.Object);
                            node.Foreground = GetNodeTextBrush(node.Object);
                            node.Image = GetNodeImage(node.Object);
                            node.FontWeight = GetNodeFontWeight(node.Object);
                            node.IsCut = GetNodeIsCut(node.Object);
                            node.Visibility = GetNodeVisibility(node.Object);
                        }
                    });
            }
        }
        catch (System.Exception e)
        {
            // The exception is logged and then rethrown unchanged.
            ApplicationLogger.LogException(e, false);
            throw;
        }
    }

    /// <summary>
    /// Queues obj, where null means the root, for child rebuilding, batched like InvalidateNode.
    /// Calls from background or thread-pool threads throw InvalidOperationException, so callers
    /// must be on a foreground thread.
    /// </summary>
    protected internal void InvalidateNodeChildren(object obj)
    {
        if (Thread.CurrentThread.IsBackground || Thread.CurrentThread.IsThreadPoolThread)
            throw new InvalidOperationException();
        bool first = !_pendingInvalidateNodeChildren.Any();
        _pendingInvalidateNodeChildren.Add(obj);
        if (first)
            SyncContext.Post(OnInvalidateNodeChildren, new StackTrace());
    }

    /// <summary>
    /// True if any row of obj is expanded; false when obj has no row.
    /// </summary>
    protected internal bool IsNodeExpanded(object obj)
    {
        List<TreeNodeEx> nodes;
        if (_objToNode.TryGetValue(obj, out nodes))
            return nodes.Any((n) => n.IsExpanded);
        return false;
    }

    /// <summary>
    /// Only changes existing rows and returns false when obj has none; unlike selection, it does
    /// not reveal hidden objects.
    /// </summary>
    protected internal bool SetNodeExpanded(object obj, bool expand)
    {
        List<TreeNodeEx> nodes;
        if (!_objToNode.TryGetValue(obj, out nodes))
            return false;
        nodes.ForEach((node) => node.IsExpanded = expand);
        return true;
    }

    /// <summary>
    /// Rebuilds the child rows of every queued object. Null is mapped to the root by hand, because
    /// the root is not in _objToNode and Dictionary lookups reject a null key.
    /// InternalSelectionUpdatesEnabled is false for the whole pass.
    /// </summary>
    private void OnInvalidateNodeChildren(object state)
    {
        var invalidateList = _pendingInvalidateNodeChildren;
        _pendingInvalidateNodeChildren = new HashSet<object>();
        InternalSelectionUpdatesEnabled = false;
        foreach (var obj in invalidateList)
        {
            List<TreeNodeEx> nodes;
            if (obj == null)
            {
                nodes = new List<TreeNodeEx>();
                nodes.Add(_root);
            }
            else
                _objToNode.TryGetValue(obj, out nodes);
            if (nodes != null)
                nodes.ForEach((node) => UpdateChildren(node));
        }
        InternalSelectionUpdatesEnabled = true;
    }

    /// <summary>
    /// A collapsed row only gets HasChildren refreshed. For an expanded row, every descendant row
    /// (each following row with a larger Indent) has its object recorded as expanded or collapsed,
    /// and then the rows are removed and rebuilt.
    /// </summary>
    private void UpdateChildren(TreeNodeEx parentNode)
    {
        if (!parentNode.IsExpanded)
        {
            parentNode.HasChildren = HasNodeChildren(parentNode.Object);
            return;
        }
        var expanded = new List<object>();
        var collapsed = new List<object>();
        for (int index = GetNodeIndex(parentNode) + 1; index < _expandedNodes.Count; index++)
        {
            var child = _expandedNodes[index];
            if (child.Indent <= parentNode.Indent)
                break;
            if (child.IsExpanded)
                expanded.Add(child.Object);
            else
                collapsed.Add(child.Object);
        }
        RemoveChildren(parentNode);
        AddChildren(parentNode);
        // States are re-applied by object to all of its rows in the tree: expanded ones in
        // depth-first order, so parents come before their children.
        foreach (object obj in expanded)
        {
            List<TreeNodeEx> nodes;
            if (_objToNode.TryGetValue(obj, out nodes))
                nodes.ForEach((node) => node.IsExpanded = true);
        }
        // Collapsed objects are collapsed again, which undoes any StartExpanded default on the
        // newly created rows.
        foreach (object obj in collapsed)
        {
            List<TreeNodeEx> nodes;
            if (_objToNode.TryGetValue(obj, out nodes))
                nodes.ForEach((node) => node.IsExpanded = false);
        }
    }

    /// <summary>
    /// Returns an empty sequence, not null, for objects without rows.
    /// </summary>
    internal IEnumerable<TreeNodeEx> NodesFromObject(object obj)
    {
        List<TreeNodeEx> nodes = null;    
        _objToNode.TryGetValue(obj, out nodes);
        return nodes ?? Enumerable.Empty<TreeNodeEx>();              
    }

    /// <summary>
    /// Called by TreeNodeEx.IsExpanded only when a row's effective expansion actually flips.
    /// </summary>
    protected internal virtual void OnExpandedChanged(TreeNodeEx parentNode)
    {
        if (parentNode.IsExpanded)
            AddChildren(parentNode);
        else
            RemoveChildren(parentNode);
    }

    /// <summary>
    /// Inserts the non-null children directly after parentNode, which must have no child rows yet,
    /// then fills any new child row that starts expanded. Example: a parent at index 3 with
    /// children a and b puts a at 4 and b at 5; if a starts expanded and has child x, x goes to 5
    /// and b moves to 6. Distinct stops an object that is listed twice from having its rows filled
    /// twice. A null child list leaves both the rows and HasChildren unchanged.
    /// </summary>
    private void AddChildren(TreeNodeEx parentNode)
    {
        var children = GetNodeChildren(parentNode.Object);
        if (children == null)
            return;
        var index = GetNodeIndex(parentNode);
        var childArray = children.Where(obj => obj != null).ToArray();
        foreach (var obj in childArray)
        {
            index++;
            var childNode = CreateNode(parentNode, obj);
            InsertNodeAt(index, childNode);
        }
        // Only this parent's new rows are filled; the object's rows elsewhere keep their children.
        foreach (var obj in childArray.Distinct())
            _objToNode[obj].ForEach((childNode) => { if (childNode.Parent == parentNode && childNode.IsExpanded) AddChildren(childNode); });
        // True only if at least one non-null child was found.
        parentNode.HasChildren = childArray.Any();
    }

    /// <summary>
    /// Finds the run of rows after parentNode with a larger Indent and removes it from the end
    /// backwards, so the indices still to visit stay valid. Example: a parent at 2 with Indent 0,
    /// followed by rows 3 (Indent 1), 4 (2), 5 (1) and 6 (0): last stops at 6, and rows 5, 4 and 3
    /// are removed. For the root, index -1 and Indent -1 mean every row is removed.
    /// </summary>
    private void RemoveChildren(TreeNodeEx parentNode)
    {
        var first = GetNodeIndex(parentNode);
        var last = first + 1;
        while (last < _expandedNodes.Count)
        {
            if (_expandedNodes[last].Indent <= parentNode.Indent)
                break;
            last++;
        }
        for (var i = last - 1; i > first; i--)
            RemoveNodeAt(i);
    }

    /// <summary>
    /// The TreeNodeEx constructor has already set the starting expansion; here the display values
    /// are pulled from the hooks, except for header rows.
    /// </summary>
    private TreeNodeEx CreateNode(TreeNodeEx parent, object obj)
    {
        var node = new TreeNodeEx(parent, obj);
        if (!node.IsHeader)
        {
            node.Text = GetNodeText(obj);
            node.Image = GetNodeImage(obj);
            node.FontWeight = GetNodeFontWeight(obj);
            node.HasChildren = HasNodeChildren(obj);
            node.IsCut = GetNodeIsCut(obj);
            node.Foreground = GetNodeTextBrush(obj);
            node.Visibility = GetNodeVisibility(node.Object);
        }
        return node;
    }

    /// <summary>
    /// Linear search that returns -1 for the root.
    /// </summary>
    private int GetNodeIndex(TreeNodeEx node)
    {
        return _expandedNodes.IndexOf(node);
    }

    /// <summary>
    /// Every inserted row is registered under its object, so lookups by object find all of its
    /// rows.
    /// </summary>
    private void InsertNodeAt(int index, TreeNodeEx node)
    {
        _expandedNodes.Insert(index, node);
        List<TreeNodeEx> nodes;
        if (!_objToNode.TryGetValue(node.Object, out nodes))
            _objToNode[node.Object] = nodes = new List<TreeNodeEx>();
        nodes.Add(node);
    }

    /// <summary>
    /// Clears _editingNode without notification when its row goes, and drops the object's map entry
    /// along with its last row.
    /// </summary>
    private void RemoveNodeAt(int index)
    {
        var node = _expandedNodes[index];
        if (node == _editingNode)
            _editingNode = null;
        _expandedNodes.RemoveAt(index);
        List<TreeNodeEx> nodes;
        if (_objToNode.TryGetValue(node.Object, out nodes))
        {
            nodes.Remove(node);
            if (nodes.Count == 0)
                _objToNode.Remove(node.Object);
        }
    }

    /// <summary>
    /// Dragged items are expected as an object[] in the data object; anything else, or a target
    /// that is one of the dragged objects, gives None without asking the subclass.
    /// </summary>
    protected internal virtual DropTargetFeedback GetDropTargetFeedback(object target, IDataObject dataObj, bool copy)
    {
        var dragged = dataObj.GetData(typeof(object[])) as object[];
        if (dragged == null || dragged.Contains(target))
            return DropTargetFeedback.None;
        return GetDropTargetFeedback(target, dragged, copy);
    }

    /// <summary>
    /// Subclass hook; the default refuses every drop.
    /// </summary>
    protected virtual DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
    {
        return DropTargetFeedback.None;
    }

    /// <summary>
    /// Applies the same checks as GetDropTargetFeedback, and ignores the drop when they fail.
    /// </summary>
    protected internal virtual void Drop(object target, IDataObject dataObj, bool copy)
    {
        var dragged = dataObj.GetData(typeof(object[])) as object[];
        if (dragged != null && !dragged.Contains(target))
            Drop(target, dragged, copy);
    }

    protected virtual void Drop(object target, object[] draggedObjects, bool copy)
    {
    }

    protected internal virtual void ContextMenu(int x, int y) {}

    /// <summary>
    /// Text placed in the editor; defaults to the displayed text.
    /// </summary>
    protected internal virtual string GetNodeEditText(object obj)
    {
        return GetNodeText(obj);
    }

    protected internal virtual void SetNodeText(object obj, string text) { }
    protected internal virtual bool CanEditNodeText(object obj) { return false; }
    protected internal virtual bool ActivateObject(object obj) { return false; }
    protected internal virtual void OnHeaderClicked(GridViewColumn col, int index) {}
    /// <summary>
    /// MakeVisible uses this to reveal selected objects that have no row; null ends its walk.
    /// </summary>
    protected abstract object GetNodeParent(object obj);
    /// <summary>
    /// AddChildren treats a null result as no change and skips null items.
    /// </summary>
    protected abstract IEnumerable<object> GetNodeChildren(object parent);
    protected abstract string GetNodeText(object obj);
    protected abstract System.Windows.Media.ImageSource GetNodeImage(object obj);
}

/// <summary>
/// One row of the flattened tree. Most properties are display values that TreeModel pushes in,
/// while selection, editing, drop target and edit text are answered by the model, which is reached
/// by walking Parent up to the TreeRoot.
/// </summary>
public class TreeNodeEx : INotifyPropertyChanged
{
    /// <summary>
    /// Left margin per indent level, in WPF device-independent units.
    /// </summary>
    const int _indentDelta = 16;
    string _text;
    System.Windows.Media.ImageSource _image;
    TreeNodeEx _parent;
    protected int _indent;
    FontWeight _fontWeight = FontWeights.Normal;
    object _object;
    bool _isExpanded, _hasChildren, _isCut, _isHeader;
    System.Windows.Media.Brush _foreground;
    Visibility _imageVis, _visibility;
    PropertyChangedEventHandler _propertyChanged;

    /// <summary>
    /// Indent is 0 under the root and one more than the parent's otherwise. A TreeHeader object
    /// makes a header row with the header's own text and brush that starts collapsed; for other
    /// objects, the model's StartExpanded decides.
    /// </summary>
    public TreeNodeEx(TreeNodeEx parent, object obj)
    {
        _parent = parent;
        if (parent is TreeRoot)
            _indent = 0;
        else
            _indent = parent.Indent + 1;
        _object = obj;
        if (obj is TreeHeader)
        {
            _isHeader = true;
            _text = ((TreeHeader)obj).Text;
            _foreground = ((TreeHeader)obj).Foreground;
            return;
        }
        _isExpanded = Model.StartExpanded(obj);
    }

    /// <summary>
    /// For TreeRoot, which sets its own indent and holds the model.
    /// </summary>
    protected TreeNodeEx()
    {
    }

    public string Text
    {
        get
        {
            return _text;
        }
        set
        {
            // These setters raise PropertyChanged only on an actual change; Image and Foreground
            // are compared by reference.
            if (value != _text)
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
    }

    public System.Windows.Media.ImageSource Image
    {
        get
        {
            return _image;
        }
        set
        {
            if (value != _image)
            {
                _image = value;
                RaisePropertyChanged("Image");
            }
        }
    }

    public Visibility ImageVisibility
    {
        get
        {
            return _imageVis;
        }
        set
        {
            if (value != _imageVis)
            {
                _imageVis = value;
                RaisePropertyChanged("ImageVisibility");
            }
        }
    }

    public FontWeight FontWeight
    {
        get { return _fontWeight; }
        set
        {
            if (value != _fontWeight)
            {
                _fontWeight = value;
                RaisePropertyChanged("FontWeight");
            }
        }
    }

    public System.Windows.Media.Brush Foreground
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
                RaisePropertyChanged("Foreground");
            }
        }
    }

    public bool IsCut
    {
        get
        {
            return _isCut;
        }
        set
        {
            if (value != _isCut)
            {
                // Opacity is derived from IsCut, so both notifications are needed.
                _isCut = value;
                RaisePropertyChanged("IsCut");
                RaisePropertyChanged("Opacity");
            }
        }
    }

    internal int Indent
    {
        get { return _indent; }
    }

    public double Opacity
    {
        // Cut rows render at 65% opacity.
        get { return _isCut ? 0.65 : 1.0; }
    }

    public Visibility Visibility
    {
        get
        {
            return _visibility;
        }
        set
        {
            _visibility = value;
        }
    }

    public bool IsHeader
    {
        get { return _isHeader; }
    }

    /// <summary>
    /// Example: Indent 2 gives 32; with ExpandRootNodes it becomes 16, and a top-level row gets
    /// -16, so every row shifts one level left.
    /// </summary>
    public Thickness IndentedMargin
    {
        get
        {
            int indent = _indent * _indentDelta;
            if (Model.ExpandRootNodes)
                indent -= _indentDelta;
            return new Thickness(indent, 0, 0, 0);
        }
    }

    public object Object
    {
        get { return _object; }
    }

    public virtual TreeModel Model
    {
        get
        {
            return _parent.Model;
        }
    }

    public TreeNodeEx Parent
    {
        get { return _parent; }
    }

    /// <summary>
    /// Top-level non-header rows under ExpandRootNodes count as expanded whatever _isExpanded
    /// holds.
    /// </summary>
    public bool ForceExpand
    {
        get { return _parent is TreeRoot && Model.ExpandRootNodes && !IsHeader; }
    }

    /// <summary>
    /// Hidden rows and force-expanded rows show no expander.
    /// </summary>
    public Visibility ShowExpander
    {
        get
        {
            if (this.Visibility == Visibility.Hidden)
                return Visibility.Hidden;
            else
                return this.ForceExpand ? Visibility.Hidden : Visibility.Visible;
        }
    }

    public bool IsExpanded
    {
        get
        {
            return _isExpanded || ForceExpand;
        }
        // Compares against the effective value, which includes ForceExpand. The model is told only
        // when storing the value really changes the effective state. Collapsing a forced row
        // stores false, but IsExpanded stays true, so only the notification is raised and a
        // binding reads true back.
        set
        {
            if (value != IsExpanded)
            {
                _isExpanded = value;
                if (value == IsExpanded)
                    Model.OnExpandedChanged(this);
                RaisePropertyChanged("IsExpanded");
            }
        }
    }

    public bool HasChildren
    {
        get
        {
            return _hasChildren;
        }
        set
        {
            if (value != _hasChildren)
            {
                _hasChildren = value;
                RaisePropertyChanged("HasChildren");
            }
        }
    }

    /// <summary>
    /// Selection belongs to the object, so every row of the same object shows the same state.
    /// </summary>
    public bool IsSelected
    {
        get { return Model.IsNodeSelected(Object); }
        set { Model.SetNodeSelected(Object, value); }
    }

    /// <summary>
    /// Setting true makes this row the model's editing row and deselects other objects; setting
    /// false ends any edit, even another row's.
    /// </summary>
    public bool IsEditing
    {
        get { return Model.EditingNode == this; }
        set { Model.EditingNode = value ? this : null; }
    }

    public bool IsDropTarget
    {
        get { return Model.CurrentDropTarget == this; }
    }

    /// <summary>
    /// Read and written through the model's hooks; the row keeps no copy.
    /// </summary>
    public string EditText
    {
        get { return Model.GetNodeEditText(Object); }
        set { Model.SetNodeText(Object, value); }
    }

    internal void RaisePropertyChanged(string propertyName)
    {
        if (_propertyChanged != null)
            _propertyChanged(this, new PropertyChangedEventArgs(propertyName));

    }

    /// <summary>
    /// Each subscription posts a deferred IsSelected notification, so a handler attached after the
    /// selection was set still receives one.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            _propertyChanged += value;
            if (Model != null)
                Model.SyncContext.Post((a) => RaisePropertyChanged("IsSelected"), null);
        }
        remove
        {
            _propertyChanged -= value;
        }
    }

    /// <summary>
    /// Builds a slash-separated path up the parent chain. The root contributes an empty name, so a
    /// row B under top-level A gives "/A/B".
    /// </summary>
    public override string ToString()
    {
        string str = this.Text ?? (_object != null ? _object.ToString() : "");
        if (_parent != null)
            str = _parent.ToString() + "/" + str;
        return str;
    }
}

/// <summary>
/// Invisible top of the row hierarchy: Indent -1 makes top-level rows 0, and it holds the model
/// that every row's Model property reaches by walking up.
/// </summary>
class TreeRoot : TreeNodeEx
{
    TreeModel _model;

    public TreeRoot(TreeModel model)
    {
        _model = model;
        _indent = -1;
    }

    public override TreeModel Model
    {
        get
        {
            return _model;
        }
    }
}
}
