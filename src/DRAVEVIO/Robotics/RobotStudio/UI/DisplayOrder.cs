namespace DRAVEVIO.Robotics.RobotStudio.UI {
    /// <summary>
    /// Ordering of child nodes in the treeview control
    /// </summary>
    public enum DisplayOrder {
        /// <summary>
        /// Default and AsIs are separate values; this file gives no ordering rule for either.
        /// </summary>
        Default,
        AsIs,
        Alphabetical
    }
}
