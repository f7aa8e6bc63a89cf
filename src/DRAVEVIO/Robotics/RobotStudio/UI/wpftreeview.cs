/*
 * Shows the nodes of a TreeModel in a list-box-based tree (_treeView), with an optional grid mode
 * that adds a header row and columns. Keyboard, mouse and drag-and-drop input becomes either calls
 * on the model (ActivateObject, ContextMenu, Drop, SetNodeSelected) or changes to a TreeNodeEx's
 * IsExpanded, IsSelected and IsEditing flags. An idle timer reads the model's ScrollIntoView
 * request, scrolls to that object's node and then clears the request. When DelaySelection is set,
 * selection changes made while a mouse button is down are queued and applied on mouse-up or when a
 * drag starts. In-place renaming starts from F2, from a second click on a selected node's text, or
 * from RenameSelectedNode, and the text is committed on Enter or on losing focus.
 */
using DRAVEVIO.Robotics.RobotStudio.Diagnostics;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
namespace DRAVEVIO.Robotics.RobotStudio.UI
{
  public partial class WpfTreeView : UserControl
  {
    /// <summary>
    /// Nodes whose selection or deselection is held back while DelaySelection is on and the mouse
    /// is down. ExecutePendingSelection applies both lists and then empties them.
    /// </summary>
    private List<TreeNodeEx> _pendingAdds = new List<TreeNodeEx>();
    private List<TreeNodeEx> _pendingRemoves = new List<TreeNodeEx>();
    /// <summary>
    /// Set by PreviewMouseDown and cleared by PreviewMouseUp. _treeView_SelectionChanged uses it to
    /// decide whether a change is queued or applied at once.
    /// </summary>
    private bool _mouseDown;
    private TreeModel _treeModel;
    /// <summary>
    /// Armed when the left button goes down on the text of a node that is already selected and no
    /// modifier is held. A matching button-up then starts editing, and a double click disarms it.
    /// </summary>
    private bool _potentialTextEdit;
    /// <summary>
    /// Press position, relative to this control, on a node's content. MouseMove measures from here
    /// to decide when a drag starts, and button-up resets it to null.
    /// </summary>
    private Point? _dragStartXY;
    /// <summary>
    /// Only one drop adorner is tracked at a time. RemoveAdorner takes it off and clears this
    /// field.
    /// </summary>
    private Adorner _dropTargetAdorner;
    private TreeNodeEx _focusNode;
    private bool _gridMode;
    private DispatcherTimer _idleTimer;
    /// <summary>
    /// During a drag, a cursor within 32 units of the tree's top or bottom edge scrolls it by 2
    /// units per feedback event.
    /// </summary>
    private const double _dragScrollTolerance = 32.0;
    private const double _dragScrollOffset = 2.0;
    private GridViewColumnCollection _gridColumns = new GridViewColumnCollection();
    /// <summary>
    /// Starts the idle timer and builds the first grid column from the GridModeTreeNodeTemplate
    /// resource. TrackSelection defaults to true.
    /// </summary>
    public WpfTreeView()
    {
      this.InitializeComponent();
      this._treeView.MouseDown += new MouseButtonEventHandler(this._treeView_MouseDown);
      this._treeView.MouseDoubleClick += new MouseButtonEventHandler(this._treeView_MouseDoubleClick);
      this._treeView.PreviewKeyDown += new KeyEventHandler(this._treeView_PreviewKeyDown);
      this._treeView.PreviewKeyUp += new KeyEventHandler(this._treeView_PreviewKeyUp);
      this._treeView.PreviewMouseDown += new MouseButtonEventHandler(this._treeView_PreviewMouseDown);
      this._treeView.PreviewMouseUp += new MouseButtonEventHandler(this._treeView_PreviewMouseUp);
      // ApplicationIdle priority lets ticks run only once the dispatcher has no more urgent work,
      // so scroll syncing waits behind layout and input.
      this._idleTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
      this._idleTimer.Interval = TimeSpan.FromMilliseconds(250.0);
      this._idleTimer.Tick += new EventHandler(this._idleTimer_Tick);
      this._idleTimer.Start();
      this.Unloaded += new RoutedEventHandler(this.WpfTreeView_Unloaded);
      this.Loaded += new RoutedEventHandler(this.WpfTreeView_Loaded);
      GridViewColumn treeColumn = new GridViewColumn();
      treeColumn.CellTemplate = (DataTemplate) this.FindResource("GridModeTreeNodeTemplate");
      // This tree column is index 0. FirstColumnHeader and FirstColumnWidth read and write it
      // directly, and AdjustColumnWidths skips it by default.
      this._gridColumns.Add(treeColumn);
      // AddHandler catches the ScrollChanged event bubbling up from the list box's inner
      // ScrollViewer. The header row is then kept aligned horizontally with the body.
      this._treeView.AddHandler(ScrollViewer.ScrollChangedEvent, new RoutedEventHandler(this._treeView_ScrollChanged));
      this.TrackSelection = true;
    }
    /// <summary>
    /// Stops the idle timer when the control is unloaded. WpfTreeView_Loaded restarts it if the
    /// control is loaded again.
    /// </summary>
    private void WpfTreeView_Unloaded(object sender, RoutedEventArgs e)
    {
      // The handler is removed before the timer stops, and WpfTreeView_Loaded adds it back. Across
      // unload and reload cycles the timer keeps exactly one subscription.
      this._idleTimer.Tick -= new EventHandler(this._idleTimer_Tick);
      this._idleTimer.Stop();
    }
    private void WpfTreeView_Loaded(object sender, RoutedEventArgs e)
    {
      // The constructor started the timer for the first load; only a stopped one is started again.
      if (this._idleTimer.IsEnabled)
        return;
      this._idleTimer.Tick += new EventHandler(this._idleTimer_Tick);
      this._idleTimer.Start();
    }
    /// <summary>
    /// Assigning the current instance again does nothing. A new model is refreshed without keeping
    /// expansion and becomes the DataContext, so bindings follow it. Null clears the DataContext.
    /// </summary>
    public TreeModel TreeModel
    {
      get
      {
        return this._treeModel;
      }
      set
      {
        if (value == this._treeModel)
          return;
        this._treeModel = value;
        if (this._treeModel != null)
          this._treeModel.Refresh(false);
        this.DataContext = this._treeModel;
      }
    }
    /// <summary>
    /// Switching swaps the item container style resource and shows or collapses the header row
    /// together. Setting the current value does nothing.
    /// </summary>
    public bool GridMode
    {
      get
      {
        return this._gridMode;
      }
      set
      {
        if (this._gridMode == value)
          return;
        this._gridMode = value;
        if (this._gridMode)
        {
          this._headerRow.Visibility = Visibility.Visible;
          this._treeView.ItemContainerStyle = (Style) this.FindResource("GridModeContainerStyle");
        }
        else
        {
          this._headerRow.Visibility = Visibility.Collapsed;
          this._treeView.ItemContainerStyle = (Style) this.FindResource("ContainerStyle");
        }
      }
    }
    public GridViewColumnCollection Columns
    {
      get
      {
        return this._gridColumns;
      }
    }
    /// <summary>
    /// Setting a fixed width and then NaN makes an auto-sized column measure its content again;
    /// setting NaN when the width is already NaN would change nothing. With three columns and the
    /// default argument, columns 1 and 2 are re-measured and column 0 keeps its width.
    /// </summary>
    public void AdjustColumnWidths(bool includeFirstColumn = false)
    {
      foreach (GridViewColumn gridViewColumn in Enumerable.Skip<GridViewColumn>(this._gridColumns, includeFirstColumn ? 0 : 1))
      {
        gridViewColumn.Width = 1.0;
        gridViewColumn.Width = double.NaN;
      }
    }
    public object FirstColumnHeader
    {
      get
      {
        return this._gridColumns[0].Header;
      }
      set
      {
        this._gridColumns[0].Header = value;
      }
    }
    public double FirstColumnWidth
    {
      get
      {
        return this._gridColumns[0].Width;
      }
      set
      {
        this._gridColumns[0].Width = value;
      }
    }
    /// <summary>
    /// Maps a UI element to the model object behind it through its DataContext. Returns null when
    /// the element is not a FrameworkElement or its DataContext is not a TreeNodeEx.
    /// </summary>
    public object GetObjectFromElement(object elem)
    {
      FrameworkElement element = elem as FrameworkElement;
      if (element == null)
        return null;
      TreeNodeEx node = element.DataContext as TreeNodeEx;
      if (node == null)
        return null;
      return node.Object;
    }
    public bool DelaySelection { get; set; }
    public bool TrackSelection { get; set; }
    public void Refresh(bool keepExpanded = true)
    {
      if (this._treeModel == null)
        return;
      this._treeModel.Refresh(keepExpanded);
    }
    /// <summary>
    /// Edits the first node of the first selected object. When no node is found, nothing changes.
    /// </summary>
    public void RenameSelectedNode()
    {
      TreeNodeEx node = Enumerable.FirstOrDefault<TreeNodeEx>(this._treeModel.NodesFromObject(Enumerable.FirstOrDefault<object>(this._treeModel.GetSelectedObjects())));
      if (node != null)
        node.IsEditing = true;
    }
    /// <summary>
    /// Scrolls only when tracking is on and the control has a non-zero size. The request is cleared
    /// on every tick that has a model, so a request made while the control is hidden or untracked
    /// is dropped, not replayed later.
    /// </summary>
    private void _idleTimer_Tick(object sender, EventArgs e)
    {
      if (this.TrackSelection && this._treeModel != null && (this._treeModel.ScrollIntoView != null && this.ActualWidth > 0.0) && this.ActualHeight > 0.0)
      {
        TreeNodeEx node = Enumerable.FirstOrDefault<TreeNodeEx>(this._treeModel.NodesFromObject(this._treeModel.ScrollIntoView));
        if (node != null)
          this._treeView.ScrollIntoView(node);
      }
      if (this._treeModel == null)
        return;
      this._treeModel.ScrollIntoView = null;
    }
    private void _treeView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Keys typed into an edit TextBox are left alone so the TextBox can handle them itself.
      if (Keyboard.FocusedElement is TextBox)
        return;
      ListBoxItem item = Keyboard.FocusedElement as ListBoxItem;
      TreeNodeEx node = item != null ? item.DataContext as TreeNodeEx : null;
      // Right and Left are always marked handled, even when no node changes, so default list
      // navigation does not run. Left never collapses a ForceExpand node.
      if (e.Key == Key.Right)
      {
        if (node != null && node.HasChildren && !node.IsExpanded)
          node.IsExpanded = true;
        e.Handled = true;
      }
      else if (e.Key == Key.Left)
      {
        if (node != null && node.IsExpanded && !node.ForceExpand)
          node.IsExpanded = false;
        e.Handled = true;
      }
      else if (e.Key == Key.F2)
      {
        // F2 starts editing only when the model allows it for this object. The key is not marked
        // handled.
        if (node == null || node.IsEditing || (this._treeModel == null || !this._treeModel.CanEditNodeText(node.Object)))
          return;
        node.IsEditing = true;
      }
      else
      {
        // Enter first offers the object to ActivateObject. Only if that returns false does it
        // toggle expansion, and only for a node that is expanded or has children; a collapsed leaf
        // is left as is. Enter is never marked handled here.
        if (e.Key != Key.Return || node == null || (node.IsEditing || this._treeModel == null || this._treeModel.ActivateObject(node.Object)) || !node.IsExpanded && !node.HasChildren)
          return;
        node.IsExpanded = !node.IsExpanded;
      }
    }
    private void _treeView_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      // The Apps key opens the model's menu at the centre of the first selected node's container,
      // converted to screen pixels and truncated to int. Without a generated container, no menu
      // opens.
      if (this._treeModel == null || e.Key != Key.Apps)
        return;
      TreeNodeEx nodeEx = Enumerable.FirstOrDefault<TreeNodeEx>(Enumerable.Where<TreeNodeEx>(Enumerable.SelectMany<object, TreeNodeEx>(this._treeModel.GetSelectedObjects(), o => this._treeModel.NodesFromObject(o)), n => n != null));
      if (nodeEx == null || nodeEx.IsEditing)
        return;
      FrameworkElement container = this._treeView.ItemContainerGenerator.ContainerFromItem(nodeEx) as FrameworkElement;
      if (container == null)
        return;
      Point point = container.PointToScreen(new Point(container.DesiredSize.Width / 2.0, container.DesiredSize.Height / 2.0));
      this._treeModel.ContextMenu((int) point.X, (int) point.Y);
    }
    private void _treeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      if (this._treeModel == null)
        return;
      FrameworkElement element = e.OriginalSource as FrameworkElement;
      if (element == null)
        return;
      TreeNodeEx node = element.DataContext as TreeNodeEx;
      if (node == null)
        return;
      // Clearing the flag keeps a later TextBlock button-up from also starting a rename on this
      // double click.
      this._potentialTextEdit = false;
      // Unlike Enter, a double click never toggles a ForceExpand node.
      if (!this._treeModel.ActivateObject(node.Object) && !node.ForceExpand && (node.IsExpanded || node.HasChildren))
        node.IsExpanded = !node.IsExpanded;
      e.Handled = true;
    }
    private void _treeView_MouseDown(object sender, MouseButtonEventArgs e)
    {
      // The pending edit text is pushed to its source before EditingNode is cleared, so a click
      // elsewhere keeps what was typed. Without Ctrl or Shift, the click then clears the model's
      // selection.
      if (this._treeModel != null)
      {
        if (this._treeModel.EditingNode != null)
        {
          DependencyObject container = this._treeView.ItemContainerGenerator.ContainerFromItem(this._treeModel.EditingNode);
          if (container != null)
          {
            TextBox textBox = WpfUtils.FindVisualChild<TextBox>(container);
            if (textBox != null)
            {
              BindingExpression bindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
              if (bindingExpression != null)
                bindingExpression.UpdateSource();
            }
          }
        }
        if (!this.IsCtrlPressed && !this.IsShiftPressed)
        {
          this._treeModel.ClearSelection();
          this._treeModel.EditingNode = null;
        }
      }
      // Keyboard focus goes to the list box so its Preview key handlers receive later keys.
      Keyboard.Focus(this._treeView);
    }
    private void _treeView_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      this._mouseDown = false;
      this.ExecutePendingSelection();
    }
    /// <summary>
    /// Does nothing unless DelaySelection is on. The flag is turned off while the queued flags are
    /// applied, so any SelectionChanged raised meanwhile applies directly instead of adding to the
    /// lists being enumerated. Adds are applied before removes.
    /// </summary>
    private void ExecutePendingSelection()
    {
      if (!this.DelaySelection)
        return;
      this.DelaySelection = false;
      foreach (TreeNodeEx node in this._pendingAdds)
        node.IsSelected = true;
      this._pendingAdds.Clear();
      foreach (TreeNodeEx node in this._pendingRemoves)
        node.IsSelected = false;
      this._pendingRemoves.Clear();
      this.DelaySelection = true;
    }
    private void _treeView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      this._mouseDown = true;
    }
    /// <summary>
    /// Enter commits the text and is marked handled, while Escape only ends editing and is not
    /// marked. In both cases focus then returns to the node's container. Exceptions are logged
    /// because an async void method has no caller to pass them to.
    /// </summary>
    private async void TextBox_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        TreeNodeEx nodeToFocus = null;
        if (e.Key == Key.Return)
        {
          ((TextBox) sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
          this._focusNode = this._treeModel.EditingNode;
          nodeToFocus = this._treeModel.EditingNode;
          this._treeModel.EditingNode = null;
          e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
          this._focusNode = this._treeModel.EditingNode;
          nodeToFocus = this._treeModel.EditingNode;
          this._treeModel.EditingNode = null;
        }
        if (nodeToFocus != null)
        {
          // The await gives the UI thread back for 80 ms. The node is then fetched again from the
          // model by its object before its container is looked up.
          await Task.Delay(80);
          nodeToFocus = Enumerable.FirstOrDefault<TreeNodeEx>(this._treeModel.NodesFromObject(nodeToFocus.Object));
          if (nodeToFocus != null)
          {
            this._treeView.Focus();
            FrameworkElement container = this._treeView.ItemContainerGenerator.ContainerFromItem(nodeToFocus) as FrameworkElement;
            if (container != null)
              container.Focus();
          }
        }
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }
    /// <summary>
    /// Commits typed text whenever the edit box loses focus, not only on Enter.
    /// </summary>
    private void TextBox_LostFocus(object sender, RoutedEventArgs e)
    {
      BindingExpression bindingExpression = ((TextBox) sender).GetBindingExpression(TextBox.TextProperty);
      if (bindingExpression == null)
        return;
      bindingExpression.UpdateSource();
    }
    /// <summary>
    /// Completes click-to-rename. The press must have armed _potentialTextEdit, the node must still
    /// be selected, no modifier may be held, and the model must allow editing.
    /// </summary>
    private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (!this._potentialTextEdit)
        return;
      this._potentialTextEdit = false;
      if (this.IsShiftPressed || this.IsCtrlPressed)
        return;
      TreeNodeEx node = ((TextBlock) sender).DataContext as TreeNodeEx;
      if (node == null || !node.IsSelected || !this._treeModel.CanEditNodeText(node.Object))
        return;
      node.IsEditing = true;
    }
    /// <summary>
    /// Leaving the event unhandled lets the press keep routing. Only a press on an already selected
    /// node arms the rename, so the first click just selects.
    /// </summary>
    private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      e.Handled = false;
      this._potentialTextEdit = false;
      if (this.IsShiftPressed || this.IsCtrlPressed)
        return;
      TreeNodeEx node = ((TextBlock) sender).DataContext as TreeNodeEx;
      if (node == null || !node.IsSelected)
        return;
      this._potentialTextEdit = true;
    }
    /// <summary>
    /// Selecting all the text means typing replaces the whole name.
    /// </summary>
    private void TextBox_Initialized(object sender, EventArgs e)
    {
      TextBox textBox = (TextBox) sender;
      textBox.SelectAll();
      textBox.Focus();
    }
    /// <summary>
    /// A press on an already selected node without modifiers is marked handled, so the selection
    /// stays as it is while a drag may start. ContentPresenter_MouseLeftButtonUp narrows it to this
    /// node afterwards.
    /// </summary>
    private void ContentPresenter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      TreeNodeEx node = ((FrameworkElement) sender).DataContext as TreeNodeEx;
      if (node == null)
        return;
      if (node.IsSelected && !this.IsShiftPressed && !this.IsCtrlPressed)
        e.Handled = true;
      this._dragStartXY = new Point?(e.GetPosition(this));
    }
    /// <summary>
    /// A drag starts once the movement exceeds the system minimum on either axis. With minimums of
    /// 4, a move of (3, 5) starts it because Y exceeds. Queued selection is applied first, so the
    /// dragged array holds the current selection. The feedback handler is attached only for this
    /// DoDragDrop call and removed in finally.
    /// </summary>
    private void ContentPresenter_MouseMove(object sender, MouseEventArgs e)
    {
      if (Mouse.LeftButton != MouseButtonState.Pressed || !this._dragStartXY.HasValue)
        return;
      Vector vector = e.GetPosition(this) - this._dragStartXY.Value;
      if (Math.Abs(vector.X) <= SystemParameters.MinimumHorizontalDragDistance && Math.Abs(vector.Y) <= SystemParameters.MinimumVerticalDragDistance)
        return;
      this.ExecutePendingSelection();
      object[] draggedObjects = Enumerable.ToArray<object>(this._treeModel.GetSelectedObjects());
      DragDrop.AddPreviewGiveFeedbackHandler(this, new GiveFeedbackEventHandler(this.OnDragDropPreviewGiveFeedback));
      try
      {
        DragDrop.DoDragDrop(this, draggedObjects, DragDropEffects.Move | DragDropEffects.Copy);
      }
      finally
      {
        DragDrop.RemovePreviewGiveFeedbackHandler(this, new GiveFeedbackEventHandler(this.OnDragDropPreviewGiveFeedback));
      }
    }
    /// <summary>
    /// Auto-scrolls during a drag. The screen cursor position is read with GetCursorPos and
    /// converted to tree coordinates. For a tree 400 high, y = 20 scrolls up 2, y = 390 (above 368)
    /// scrolls down 2, and positions between these do not scroll.
    /// </summary>
    private void OnDragDropPreviewGiveFeedback(object sender, GiveFeedbackEventArgs e)
    {
      ScrollViewer scrollViewer = WpfUtils.FindVisualChild<ScrollViewer>(this._treeView);
      if (scrollViewer == null)
        return;
      WpfTreeView.Win32.POINT lpPoint;
      WpfTreeView.Win32.GetCursorPos(out lpPoint);
      double cursorY = this._treeView.PointFromScreen(new Point(lpPoint.X, lpPoint.Y)).Y;
      if (cursorY < _dragScrollTolerance)
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - _dragScrollOffset);
      else if (cursorY > this._treeView.ActualHeight - _dragScrollTolerance)
        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + _dragScrollOffset);
    }
    /// <summary>
    /// Without modifiers, every other selected object is deselected and this one is kept. Ctrl or
    /// Shift leaves a multi-selection intact. The drag origin is always reset.
    /// </summary>
    private void ContentPresenter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      TreeNodeEx node = ((FrameworkElement) sender).DataContext as TreeNodeEx;
      if (node == null)
        return;
      if (!this.IsShiftPressed && !this.IsCtrlPressed)
      {
        // ToArray copies the selection first, because SetNodeSelected changes it during the loop.
        foreach (object o in Enumerable.ToArray<object>(Enumerable.Except<object>(this._treeModel.GetSelectedObjects(), Enumerable.Repeat<object>(node.Object, 1))))
          this._treeModel.SetNodeSelected(o, false);
      }
      this._dragStartXY = new Point?();
    }
    /// <summary>
    /// CanDrop shows a rectangle adorner and InsertAfter an insert adorner. None shows nothing, and
    /// any other feedback value throws.
    /// </summary>
    private void Container_DragEnter(object sender, DragEventArgs e)
    {
      TreeNodeEx nodeEx = ((FrameworkElement) sender).DataContext as TreeNodeEx;
      if (nodeEx == null)
        return;
      DropTargetFeedback dropTargetFeedback = this.GetDropTargetFeedback(nodeEx, e, this.IsCtrlPressed);
      if (dropTargetFeedback == DropTargetFeedback.None)
        return;
      FrameworkElement owner = (FrameworkElement) sender;
      if (dropTargetFeedback == DropTargetFeedback.CanDrop)
        this._dropTargetAdorner = new DropTargetRectAdorner(owner);
      else if (dropTargetFeedback == DropTargetFeedback.InsertAfter)
        this._dropTargetAdorner = new DropTargetInsertAdorner(owner);
      else
        throw new Exception();
      AdornerLayer.GetAdornerLayer(owner).Add(this._dropTargetAdorner);
    }
    /// <summary>
    /// Ctrl held means copy, otherwise move. None is reported when the model refuses this target.
    /// </summary>
    private void Container_DragOver(object sender, DragEventArgs e)
    {
      TreeNodeEx nodeEx = ((FrameworkElement) sender).DataContext as TreeNodeEx;
      if (nodeEx == null)
        return;
      bool copy = this.IsCtrlPressed;
      e.Effects = this.GetDropTargetFeedback(nodeEx, e, copy) != DropTargetFeedback.None ? (copy ? DragDropEffects.Copy : DragDropEffects.Move) : DragDropEffects.None;
      e.Handled = true;
    }
    private void Container_DragLeave(object sender, DragEventArgs e)
    {
      this.RemoveAdorner((Visual) sender);
    }
    /// <summary>
    /// The model's feedback is checked again with the Ctrl state at the moment of the drop, and
    /// only then is Drop called.
    /// </summary>
    private void Container_Drop(object sender, DragEventArgs e)
    {
      TreeNodeEx nodeEx = ((FrameworkElement) sender).DataContext as TreeNodeEx;
      if (nodeEx == null)
        return;
      this.RemoveAdorner((Visual) sender);
      bool copy = this.IsCtrlPressed;
      if (this._treeModel.GetDropTargetFeedback(nodeEx.Object, e.Data, copy) == DropTargetFeedback.None)
        return;
      this._treeModel.Drop(nodeEx.Object, e.Data, copy);
    }
    /// <summary>
    /// Opens the model's context menu at the pointer in screen coordinates, but only for a selected
    /// node and not while a TextBox has focus. Exceptions from the menu are logged.
    /// </summary>
    private void ContentPresenter_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      TreeNodeEx node = ((FrameworkElement) sender).DataContext as TreeNodeEx;
      if (node == null || !node.IsSelected || Keyboard.FocusedElement is TextBox)
        return;
      Point point = this.PointToScreen(e.GetPosition(this));
      try
      {
        this._treeModel.ContextMenu((int) point.X, (int) point.Y);
      }
      catch (Exception ex)
      {
        ApplicationLogger.LogException(ex);
      }
    }
    /// <summary>
    /// The tooltip text is fetched from the model each time it opens. An empty text sets a hidden
    /// ToolTip, so no popup appears.
    /// </summary>
    private void Grid_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
      Grid grid = sender as Grid;
      if (grid == null)
        return;
      TreeNodeEx node = grid.DataContext as TreeNodeEx;
      if (node == null)
        return;
      string nodeToolTip = this._treeModel.GetNodeToolTip(node.Object);
      if (!string.IsNullOrEmpty(nodeToolTip))
        grid.ToolTip = nodeToolTip;
      else
        grid.ToolTip = new ToolTip()
        {
          Visibility = Visibility.Hidden
        };
    }
    /// <summary>
    /// Syncs list-box selection into the nodes' IsSelected flags. Nothing happens while the model
    /// has internal updates disabled, and that flag is turned off here during the cleanup so the
    /// cleanup does not re-enter.
    /// </summary>
    private void _treeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (this._treeModel == null || !this._treeModel.InternalSelectionUpdatesEnabled)
        return;
      if (e.AddedItems.Count > 0)
      {
        this._treeModel.InternalSelectionUpdatesEnabled = false;
        // Deselects model objects whose nodes are not selected among the list items. With {A, B}
        // selected in the model but only A's node selected in the list, B is deselected.
        foreach (object o in Enumerable.ToArray<object>(Enumerable.Except<object>(this._treeModel.GetSelectedObjects(), Enumerable.Select<TreeNodeEx, object>(Enumerable.Where<TreeNodeEx>(Enumerable.OfType<TreeNodeEx>(this._treeView.Items), n => n.IsSelected), n => n.Object))))
          this._treeModel.SetNodeSelected(o, false);
        this._treeModel.InternalSelectionUpdatesEnabled = true;
      }
      // Changes are queued only while DelaySelection is on and a button is down. Otherwise they
      // apply at once.
      foreach (TreeNodeEx node in Enumerable.OfType<TreeNodeEx>(e.RemovedItems))
      {
        if (this.DelaySelection && this._mouseDown)
          this._pendingRemoves.Add(node);
        else
          node.IsSelected = false;
      }
      foreach (TreeNodeEx node in Enumerable.OfType<TreeNodeEx>(e.AddedItems))
      {
        if (this.DelaySelection && this._mouseDown)
          this._pendingAdds.Add(node);
        else
          node.IsSelected = true;
      }
    }
    private void Header_Click(object sender, RoutedEventArgs e)
    {
      GridViewColumnHeader header = e.OriginalSource as GridViewColumnHeader;
      if (header == null || this._treeModel == null)
        return;
      // Passes the clicked column together with its index in the column collection.
      this._treeModel.OnHeaderClicked(header.Column, this._gridColumns.IndexOf(header.Column));
    }
    private void _treeView_ScrollChanged(object sender, RoutedEventArgs e)
    {
      // Mirrors the body's horizontal offset onto the header row.
      this._headerScrollViewer.ScrollToHorizontalOffset(((ScrollChangedEventArgs) e).HorizontalOffset);
    }
    private DropTargetFeedback GetDropTargetFeedback(TreeNodeEx targetNode, DragEventArgs e, bool copy)
    {
      return this._treeModel.GetDropTargetFeedback(targetNode.Object, e.Data, copy);
    }
    /// <summary>
    /// True when either the left or the right Ctrl key is down.
    /// </summary>
    private bool IsCtrlPressed
    {
      get
      {
        if (!Keyboard.IsKeyDown(Key.LeftCtrl))
          return Keyboard.IsKeyDown(Key.RightCtrl);
        return true;
      }
    }
    private bool IsShiftPressed
    {
      get
      {
        if (!Keyboard.IsKeyDown(Key.LeftShift))
          return Keyboard.IsKeyDown(Key.RightShift);
        return true;
      }
    }
    /// <summary>
    /// Does nothing when no adorner is shown.
    /// </summary>
    private void RemoveAdorner(Visual owner)
    {
      if (this._dropTargetAdorner == null)
        return;
      AdornerLayer.GetAdornerLayer(owner).Remove(this._dropTargetAdorner);
      this._dropTargetAdorner = null;
    }
    internal WpfTreeListBox ListBox
    {
      get
      {
        return this._treeView;
      }
    }
    /// <summary>
    /// Win32 interop for reading the screen cursor position during a drag.
    /// </summary>
    private class Win32
    {
      [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
      public static extern bool GetCursorPos(out WpfTreeView.Win32.POINT lpPoint);
      /// <summary>
      /// Sequential layout of two ints matches the native POINT that GetCursorPos fills.
      /// </summary>
      [StructLayout(LayoutKind.Sequential)]
      public struct POINT
      {
        public int X;
        public int Y;
        /// <summary>
        /// Converts the integer pixel coordinates into a WPF Point.
        /// </summary>
        public static implicit operator Point(WpfTreeView.Win32.POINT point)
        {
          return new Point(point.X, point.Y);
        }
      }
    }
  }
}
