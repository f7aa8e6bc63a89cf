using System;
using System.Linq;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio.UI {


    
    /// <summary>
    /// A list of <see cref="WpfTreeNode"/>
    /// </summary>
    public class WpfTreeNodeCollection : ICollection<WpfTreeNode> {

        // List of treenodes, as is
        List<WpfTreeNode> _list = new List<WpfTreeNode>();
        // Parent node
        WpfTreeNode _parent;
        // Display order
        DisplayOrder _displayOrder;

        internal WpfTreeNodeCollection(WpfTreeNode parent) {
            _parent = parent;
        }

        #region ICollection implementation
        public void Add(WpfTreeNode item) {
            // Duplicates are not rejected; adding the same node twice lists it twice.
            item.Parent = _parent;
            _list.Add(item);

            // update parent check state if item is a child node. 
            if (_parent is WpfCheckedTreeNode && item is WpfCheckedTreeNode && ((WpfCheckedTreeNode)item).NotifyParent)
                ((WpfCheckedTreeNode)_parent).ChildChecked();

            _parent.InvalidateChildren();
        }
        /// <summary>
        /// The parent's ChildChecked runs at most once for the whole batch, and InvalidateChildren
        /// runs once, even when items is empty.
        /// </summary>
        public void AddRange(IEnumerable<WpfTreeNode> items) {
            bool notify = false;
            foreach (WpfTreeNode item in items) {
                item.Parent = _parent;
                _list.Add(item);

                if (item is WpfCheckedTreeNode && ((WpfCheckedTreeNode)item).NotifyParent)
                    notify = true;
            }
            // update parent check state if one or more items is a child node. 
            if (notify && _parent is WpfCheckedTreeNode)
                ((WpfCheckedTreeNode)_parent).ChildChecked();
            _parent.InvalidateChildren();
        }
        public void Insert(int index, WpfTreeNode item) {
            item.Parent = _parent;
            _list.Insert(index, item);

            // update parent check state if item is a child node. 
            if (_parent is WpfCheckedTreeNode && item is WpfCheckedTreeNode && ((WpfCheckedTreeNode)item).NotifyParent)
                ((WpfCheckedTreeNode)_parent).ChildChecked();
            _parent.InvalidateChildren();
        }
        public int IndexOf(WpfTreeNode item) {
            return _list.IndexOf(item);
        }
        public bool Remove(object tag) {
            // Tags are compared by reference, so a boxed value equal to a node's tag will not
            // match; only the first matching node is removed.
            WpfTreeNode n = _list.FirstOrDefault(m => m.Tag == tag);
            if (n == null)
                return false;
            return Remove(n);
        }
        public bool Remove(WpfTreeNode item) {
            bool ok = _list.Remove(item);
            if (ok) {
                // Parent is cleared only when the node was actually in this list, so removing a
                // node from another collection leaves its parent alone.
                item.Parent = null;
                // update parent check state if item is a child node. 
                if (_parent is WpfCheckedTreeNode && item is WpfCheckedTreeNode && ((WpfCheckedTreeNode)item).NotifyParent)
                    ((WpfCheckedTreeNode)_parent).ChildChecked();
                _parent.InvalidateChildren();
            }
            return ok;
        }
        public void RemoveWhere(Predicate<WpfTreeNode> pred) {
            // The matches are copied with ToList before removal, because removing while
            // enumerating _list would throw; each removal then runs the single-item Remove and
            // notifies the parent once per match.
            _list.Where(n => pred(n)).ToList().ForEach(n => Remove(n));
        }
        public void Clear() {
            // NotifyParent is read before the nodes are detached and the list emptied; after Clear
            // there is nothing left to inspect.
            bool notifyParent = _list.OfType<WpfCheckedTreeNode>().Any(n => n.NotifyParent);

            foreach (WpfTreeNode item in _list)
                item.Parent = null;

            _list.Clear();

            // update parent check state if item is a child node. 
            if (notifyParent && _parent is WpfCheckedTreeNode)
                ((WpfCheckedTreeNode)_parent).ChildChecked();
            _parent.InvalidateChildren();
        }
        public bool Contains(WpfTreeNode item) {
            return _list.Contains(item);
        }
        public void CopyTo(WpfTreeNode[] array, int arrayIndex) {
            _list.CopyTo(array, arrayIndex);
        }
        public int Count {
            get { return _list.Count; }
        }
        public bool IsReadOnly {
            get { return false; }
        }
        public IEnumerator<WpfTreeNode> GetEnumerator() {
            return _list.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _list.GetEnumerator();
        }
        #endregion
        #region Display and sort
        /// <summary>
        /// Gets or sets the ordering of node display in the treeview control.
        /// </summary>
        public DisplayOrder DisplayOrder {
            get { return _displayOrder; }
            set {
                if (value == _displayOrder)
                    return;
                _displayOrder = value;
                // Setting the same order again returns early and skips the re-layout.
                _parent.InvalidateChildren();
            }
        }
        /// <summary>
        /// Display non expandable nodes after the expandable nodes.
        /// </summary>
        public bool DisplayLeafsLast {
            get;
            set;
        }
        #endregion

    }
}
