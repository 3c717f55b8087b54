using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using Dynamo.Controls;
using Dynamo.ViewModels;
using Dynamo.Views;
using Dynamo.Wpf.Extensions;

using HelixToolkit.Wpf.SharpDX;

namespace ClutchKeysViewExtension.Example
{
    /// <summary>
    /// Does the host's part: builds a window holding the elements that the extension looks up,
    /// creates the extension and calls it as the host would.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Window window = CreateHostWindow();

            var extension = new ClutchKeysViewExtension();
            extension.Startup(new ViewStartupParams());
            extension.Loaded(new ViewLoadedParams(window));

            window.Closed += (sender, e) =>
            {
                extension.Shutdown();
                extension.Dispose();
            };

            new Application().Run(window);
        }

        /// <summary>
        /// Builds a window with its own name scope and, under the names the extension looks up, a
        /// Settings menu with seven entries, a grid holding the 3D view and a border holding the
        /// 2D workspace.
        /// </summary>
        private static Window CreateHostWindow()
        {
            var window = new Window { Title = "Clutch Keys View Extension example", Width = 1000, Height = 600 };
            NameScope.SetNameScope(window, new NameScope());

            var settingsMenuItem = new MenuItem { Header = "Settings" };
            for (int i = 1; i <= 7; i++)
            {
                settingsMenuItem.Items.Add(new MenuItem { Header = $"Host setting {i}" });
            }
            window.RegisterName("SettingsMenuTab", settingsMenuItem);

            var backgroundGrid = new Grid { Background = Brushes.LightSteelBlue };
            backgroundGrid.Children.Add(new Viewport3DX());
            window.RegisterName("BackgroundGrid", backgroundGrid);

            var zoomBorder = new ZoomBorder
            {
                DataContext = new WorkspaceViewModel(),
                Background = Brushes.WhiteSmoke,
                Child = new Canvas()
            };
            var border = new Border { Child = new WorkspaceView { Content = zoomBorder } };
            window.RegisterName("Border", border);

            var menu = new Menu();
            menu.Items.Add(settingsMenuItem);
            DockPanel.SetDock(menu, Dock.Top);

            var views = new UniformGrid { Columns = 2 };
            views.Children.Add(backgroundGrid);
            views.Children.Add(border);

            var dockPanel = new DockPanel();
            dockPanel.Children.Add(menu);
            dockPanel.Children.Add(views);
            window.Content = dockPanel;

            return window;
        }
    }
}
