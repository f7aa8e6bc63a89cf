/*
 * Extends the WPF grid view column with a settable string naming the property to sort by.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public class GridViewSortColumn : GridViewColumn
    {
        public String SortProperty
        {
            get;
            set;
        }
    }
}
