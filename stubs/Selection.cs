// Stand-in for the host application's selection API, which the host hands to this library when it
// loads it. Only the members this library calls are here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RobotStudio
{
    /// <summary>
    /// The application's selection, shared by every window.
    /// </summary>
    public static class Selection
    {
        static Selection()
        {
            SelectedObjects = new SelectionCollection();
        }

        public static SelectionCollection SelectedObjects { get; private set; }
    }

    /// <summary>
    /// The selected objects in selection order; raises an event for each object added or removed.
    /// </summary>
    public class SelectionCollection : IEnumerable<object>
    {
        private readonly List<object> _objects = new List<object>();

        public event SelectionEventHandler ObjectAdded;

        public event SelectionEventHandler ObjectRemoved;

        /// <summary>
        /// The selected object when exactly one is selected, else null.
        /// </summary>
        public object SingleSelectedObject
        {
            get { return _objects.Count == 1 ? _objects[0] : null; }
        }

        public bool Contains(object obj)
        {
            return _objects.Contains(obj);
        }

        public void Add(object obj)
        {
            if (_objects.Contains(obj))
                return;
            _objects.Add(obj);
            if (ObjectAdded != null)
                ObjectAdded(this, new SelectionEventArgs(obj, SelectionReason.Added));
        }

        public void Remove(object obj)
        {
            if (_objects.Remove(obj) && ObjectRemoved != null)
                ObjectRemoved(this, new SelectionEventArgs(obj, SelectionReason.Removed));
        }

        public void Clear()
        {
            foreach (object obj in _objects.ToArray())
                Remove(obj);
        }

        public IEnumerator<object> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);

    public class SelectionEventArgs : EventArgs
    {
        public SelectionEventArgs(object selectionObject, SelectionReason reason)
        {
            SelectionObject = selectionObject;
            Reason = reason;
        }

        public object SelectionObject { get; private set; }

        public SelectionReason Reason { get; private set; }
    }

    public enum SelectionReason
    {
        Added,
        Removed
    }
}
