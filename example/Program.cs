/*
 * Starts a WPF application that, on startup, fills a tree model with a checked "Parts" node
 * holding two checked children plus a plain "Station" node, and shows that model in a WpfTreeView
 * inside a window.
 */
using System;
using System.Windows;
using DRAVEVIO.Robotics.RobotStudio.UI;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();
            // The model is built here, once Run has set up the thread's SynchronizationContext.
            app.Startup += (sender, e) =>
            {
                var model = new WpfTreeModel();
                var parts = new WpfCheckedTreeNode("Parts", null, new WpfTreeNode[]
                {
                    new WpfCheckedTreeNode("Bolt", null),
                    new WpfCheckedTreeNode("Nut", null),
                });
                model.Root.Children.Add(parts);
                model.Root.Children.Add(new WpfTreeNode("Station", null));
                var window = new Window { Title = "WpfTreeView", Width = 300, Height = 300 };
                window.Content = new WpfTreeView { TreeModel = model };
                window.Show();
            };
            // Run blocks until the application shuts down, which by default happens when its last
            // window closes.
            app.Run();
        }
    }
}
