namespace DRAVEVIO.Robotics.RobotStudio.UI {
    /// <summary>
    /// Ordering of child nodes in the treeview control
    /// </summary>
    public enum DisplayOrder {
        /// <summary>
        /// Natural order of the model's SortProperty, in its SortDirection.
        /// </summary>
        Default,
        /// <summary>
        /// The order the nodes were added in.
        /// </summary>
        AsIs,
        /// <summary>
        /// Natural order of the text, ascending.
        /// </summary>
        Alphabetical
    }
}
