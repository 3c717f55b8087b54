/*
 * Adds a navigation submenu to Dynamo's settings menu and switches mouse navigation between
 * Dynamo's defaults and an Alias-style scheme. Loaded reads the saved choice, builds the menu and
 * hooks the background grid's LayoutUpdated. The first layout pass that finds the 3D viewport
 * applies its bindings, and every pass checks that the 2D workspace view has the matching
 * handlers. In Alias mode, dragging with Alt+Shift and the right button zooms the 2D canvas, and
 * the wheel zooms it through a reflected internal Dynamo call. Shutdown saves the choice and
 * unhooks the grid.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ClutchKeysViewExtension.Infrastructure;

using Dynamo.Controls;
using Dynamo.Models;
using Dynamo.Utilities;
using Dynamo.ViewModels;
using Dynamo.Views;
using Dynamo.Wpf.Extensions;

using HelixToolkit.Wpf.SharpDX;

using Keyboard = System.Windows.Input.Keyboard;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace ClutchKeysViewExtension
{
    public class ClutchKeysViewExtension : IViewExtension, IDisposable
    {
        /// <summary>
        /// Zoom step applied on each mouse-move event during an Alt+Shift right-drag, whatever the
        /// distance moved; its sign follows the drag direction.
        /// </summary>
        private const double aliasZoomStep = 0.2;
        /// <summary>
        /// Zoom step applied on each wheel event in Alias mode, with its sign taken from the wheel
        /// delta.
        /// </summary>
        private const double dynamoZoomStep = 1.0;

        /// <summary>
        /// New for each instance; besides serving as UniqueId, it is stamped on the workspace
        /// view's Tag to mark that this instance has already attached its 2D handlers.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();
        private readonly Logger logger = new Logger();

        // Menu item that uses default Dynamo navigation settings.
        private MenuItem defaultSettingsMenuItem;

        // Menu items that uses Alias navigation settings.
        private MenuItem aliasSettingsMenuItem;

        /// <summary>
        /// Set in Loaded and saved in Shutdown, so Shutdown relies on Loaded having run first.
        /// </summary>
        private PreferenceSettings preferenceSettings;
        private ViewLoadedParams viewLoadedParams;
        /// <summary>
        /// Cached by FindWatch3DView once found; it stays null until the viewport appears under the
        /// background grid.
        /// </summary>
        private Viewport3DX watch3DView;
        /// <summary>
        /// Last workspace view found by Update2DViewClutchKeys; drag-zoom pointer positions are
        /// measured relative to it.
        /// </summary>
        private WorkspaceView workspace;
        /// <summary>
        /// Loaded on the first zoom and kept; while a load fails it stays null, so the load is
        /// retried on the next zoom.
        /// </summary>
        private Assembly dynamoCoreAssembly;
        /// <summary>
        /// Set after the first layout pass in which the 3D viewport was found and its bindings
        /// applied.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// True from an Alt+Shift right-button press until the right button is released.
        /// </summary>
        private bool isZooming;
        /// <summary>
        /// Pointer position at the press or at the last move that zoomed; the next move's vertical
        /// offset is measured from it.
        /// </summary>
        private Point position;

        public string UniqueId => id.ToString();

        public string Name => Properties.Resources.ClutchKeysViewExtension;

        public void Startup(ViewStartupParams p)
        {
        }

        public void Loaded(ViewLoadedParams p)
        {
            viewLoadedParams = p;
            // Must come before the menu is built, because the menu reads the setting to choose its
            // checked item.
            preferenceSettings = PreferenceSettings.LoadOrCreate(logger);

            CreateNavigationSettingsMenu();
            // Bindings are not applied here; the layout handler applies them once the views are
            // found in the visual tree.
            SubscribeToDynamoEvents();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is released here; event unhooking happens in Shutdown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Shutdown()
        {
            // Save logs through the logger that LoadOrCreate stored, so LoadOrCreate must have
            // run.
            preferenceSettings.Save();
            UnsubscribeFromDynamoEvents();
        }

        /// <summary>
        /// Creates a menu item under the Settings tab in the menu bar.
        /// The menu item is used for configuring navigation settings.
        /// </summary>
        private void CreateNavigationSettingsMenu()
        {
            try
            {
                // Create "Navigation Settings" menu item under settings menu.
                MenuItem navigationSettingsMenuItem = new MenuItem();
                navigationSettingsMenuItem.Header = Properties.Resources.NavigationSettings;

                // Create "Default" menu item under "Navigation Settings" menu.
                defaultSettingsMenuItem = new MenuItem();
                defaultSettingsMenuItem.Header = Properties.Resources.NavigationSettingsDefault;
                defaultSettingsMenuItem.Click += DefaultSettingsMenuItem_Click;

                // Create "Alias" menu item under "Navigation Settings" menu.
                aliasSettingsMenuItem = new MenuItem();
                aliasSettingsMenuItem.Header = Properties.Resources.NavigationSettingsAlias;
                aliasSettingsMenuItem.Click += AliasSettingsMenuItem_Click;

                // Set initial checked status based on settings.
                switch (preferenceSettings.NavigationSettings)
                {
                    case NavigationSettings.Default:
                        defaultSettingsMenuItem.IsChecked = true;
                        break;
                    case NavigationSettings.Alias:
                        aliasSettingsMenuItem.IsChecked = true;
                        break;
                    default:
                        logger.Error($"Unsupported navigation settings: {preferenceSettings.NavigationSettings}");
                        break;
                }

                // Add "Default" and "Alias" menu item to "Navigation Settings" menu.
                navigationSettingsMenuItem.Items.Add(defaultSettingsMenuItem);
                navigationSettingsMenuItem.Items.Add(aliasSettingsMenuItem);

                // The settings menu is found by its XAML name; if it is missing, the submenu is
                // built but never shown, so its click handlers never run.
                MenuItem settingsMenuItem = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.SettingsMenuTab) as MenuItem;
                if (settingsMenuItem == null)
                {
                    logger.Error("Failed to find settings menu");
                    return;
                }

                // Inserts at a fixed index; Items.Insert throws if the menu has fewer than seven
                // items, and the catch below logs that, leaving the submenu unattached.
                settingsMenuItem.Items.Insert(7, navigationSettingsMenuItem);
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Handler for "Default" menu item click.
        /// </summary>
        private void DefaultSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two items are plain menu items, so exclusivity is kept by hand; clicking the
                // already selected item just leaves it checked.
                aliasSettingsMenuItem.IsChecked = false;
                defaultSettingsMenuItem.IsChecked = true;

                // If navigation settings has been changed, override clutch keys and save current setting.
                if (preferenceSettings.NavigationSettings != NavigationSettings.Default)
                {
                    // The change is held in memory only and reaches disk in Shutdown.
                    preferenceSettings.NavigationSettings = NavigationSettings.Default;
                    // Reapplying only on a real change keeps the Alias bindings from being added
                    // to the viewport a second time.
                    UpdateDynamoClutchKeys();
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Handler for "Alias" menu item click.
        /// </summary>
        private void AliasSettingsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mirrors the Default handler with the roles of the two items swapped.
                defaultSettingsMenuItem.IsChecked = false;
                aliasSettingsMenuItem.IsChecked = true;

                // If navigation settings has been changed, override clutch keys and save current setting.
                if (preferenceSettings.NavigationSettings != NavigationSettings.Alias)
                {
                    preferenceSettings.NavigationSettings = NavigationSettings.Alias;
                    UpdateDynamoClutchKeys();
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        private void SubscribeToDynamoEvents()
        {
            // If the grid is not found, nothing is hooked and the saved setting is never applied
            // at startup.
            var backgroundGrid = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.BackgroundGrid) as Grid;
            if (backgroundGrid == null)
            {
                logger.Error("Failed to find the background grid");
                return;
            }

            backgroundGrid.LayoutUpdated += BackgroundGrid_LayoutUpdated;
        }

        private void UnsubscribeFromDynamoEvents()
        {
            var backgroundGrid = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.BackgroundGrid) as Grid;
            if (backgroundGrid == null)
            {
                logger.Error("Failed to find the background grid");
                return;
            }

            // Removing a handler that was never added does nothing, so this also runs cleanly when
            // subscribing failed.
            backgroundGrid.LayoutUpdated -= BackgroundGrid_LayoutUpdated;
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so this runs often; the flag limits 3D
        /// setup to one time, while the 2D check repeats cheaply thanks to the Tag stamp and so
        /// picks up new workspace views.
        /// </summary>
        private void BackgroundGrid_LayoutUpdated(object sender, EventArgs e)
        {
            // Should check layout updates only once, as soon as the 3D view exists.
            if (!isInitialized && FindWatch3DView() != null)
            {
                UpdateDynamoClutchKeys();
                // Set even if the update only logged an error, so a failed first application is
                // not retried from here.
                isInitialized = true;
            }

            Update2DViewClutchKeys();
        }

        private void UpdateDynamoClutchKeys()
        {
            try
            {
                // This local shadows the cached field of the same name; once the viewport is
                // found, both refer to the same viewport.
                Viewport3DX watch3DView = FindWatch3DView();
                if (watch3DView == null)
                {
                    logger.Error("Failed to find watch3DView");
                    return;
                }

                switch (preferenceSettings.NavigationSettings)
                {
                    case NavigationSettings.Default:
                        // Removal works by reference, so only the exact AliasClutchKeys instances
                        // added in Alias mode are dropped and Dynamo's own bindings stay.
                        AliasClutchKeys.Pan.ForEach(item => watch3DView.InputBindings.Remove(item));
                        AliasClutchKeys.Zoom.ForEach(item => watch3DView.InputBindings.Remove(item));
                        AliasClutchKeys.Rotate.ForEach(item => watch3DView.InputBindings.Remove(item));
                        break;
                    case NavigationSettings.Alias:
                        // This is reached only at first setup or after a real change from Default,
                        // so each binding is added one time.
                        watch3DView.InputBindings.AddRange(AliasClutchKeys.Pan);
                        watch3DView.InputBindings.AddRange(AliasClutchKeys.Zoom);
                        watch3DView.InputBindings.AddRange(AliasClutchKeys.Rotate);
                        break;
                    default:
                        logger.Error($"Unsupported navigation settings: {preferenceSettings.NavigationSettings}");
                        break;
                }

                // Forces the 2D handlers to be reapplied even though the workspace Tag already
                // carries this instance's id.
                Update2DViewClutchKeys(true);
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        private void Update2DViewClutchKeys(bool forceUpdate = false)
        {
            try
            {
                // Returns without logging because this runs on every layout pass until the views
                // exist.
                var border = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.Border) as DependencyObject;
                if (border == null)
                {
                    return;
                }

                // Takes the first WorkspaceView found by a depth-first search under the border.
                workspace = border.GetChildOfType<WorkspaceView>();
                if (workspace == null)
                {
                    return;
                }

                // Only update when needed.
                if (forceUpdate == false && workspace.Tag != null)
                {
                    // A matching Tag means this workspace view was already handled; a new view
                    // instance lacks the stamp and is handled on the next layout pass.
                    if (workspace.Tag.ToString() == id.ToString())
                    {
                        return;
                    }
                }

                // Haven't updated logic with the current settings. Update it.
                workspace.Tag = id.ToString();
                
                // The stamp is written before this switch, so a view is also marked handled when
                // the setting is unsupported.
                switch (preferenceSettings.NavigationSettings)
                {
                    case NavigationSettings.Default:
                        // Removing handlers that were never attached does nothing, so Default mode
                        // needs no check on a fresh view.
                        workspace.MouseRightButtonDown -= Workspace_MouseRightButtonDown;
                        workspace.MouseMove -= Workspace_MouseMove;
                        workspace.MouseRightButtonUp -= Workspace_MouseRightButtonUp;
                        workspace.PreviewMouseWheel -= Workspace_PreviewMouseWheel;
                        break;
                    case NavigationSettings.Alias:
                        // The Tag stamp, or a forced update after a real setting change, keeps
                        // each handler attached only once per view.
                        workspace.MouseRightButtonDown += Workspace_MouseRightButtonDown;
                        workspace.MouseMove += Workspace_MouseMove;
                        workspace.MouseRightButtonUp += Workspace_MouseRightButtonUp;
                        workspace.PreviewMouseWheel += Workspace_PreviewMouseWheel;
                        break;
                    default:
                        logger.Error($"Unsupported navigation settings: {preferenceSettings.NavigationSettings}");
                        break;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        private void Workspace_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If alt + shift is pressed, zooming is started.
            if (IsAltShiftPressed())
            {
                // The event is not marked handled, so Dynamo still receives the right-button
                // press.
                isZooming = true;
                position = e.GetPosition(workspace);
            }
        }

        private void Workspace_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (isZooming && IsAltShiftPressed())
                {
                    double zoomDelta = 0;

                    // This ZoomBorder lookup only gates the zoom; Zoom looks it up again.
                    var border = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.Border) as DependencyObject;
                    if (border != null)
                    {
                        var zoomBorder = border.GetChildOfType<ZoomBorder>();
                        if (zoomBorder != null)
                        {
                            Point newPosition = e.GetPosition(workspace);
                            // Positive when the pointer moves up: a press at Y=300 and a move to
                            // Y=290 give 10 and a step of +0.2, while a move to Y=310 gives -10
                            // and a step of -0.2.
                            zoomDelta = position.Y - newPosition.Y;
                            double zoomStep = zoomDelta > 0 ? aliasZoomStep : -aliasZoomStep;

                            // The position advances only after a successful zoom, so a failed
                            // attempt leaves the offset to build up into the next move.
                            if (zoomDelta != 0 && Zoom(zoomDelta, zoomStep))
                            {
                                position = newPosition;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        private void Workspace_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                // A notch of 120 gives a step of +1.0 and -120 gives -1.0; only the sign of the
                // delta is used.
                int zoomDelta = e.Delta;
                double zoomStep = zoomDelta > 0 ? dynamoZoomStep : -dynamoZoomStep;

                if (Zoom(zoomDelta, zoomStep))
                {
                    // Don't send the event to ZoomBorder.
                    // Otherwise, Dynamo will zoom twice (one from ZoomBorder, another from WorkspaceViewModel).
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception.Message);
                logger.Error(exception.StackTrace);
            }
        }

        /// <summary>
        /// Returns true only when the internal zoom was invoked; the caller then treats the event
        /// as consumed.
        /// </summary>
        private bool Zoom(double zoomDelta, double zoomStep)
        {
            var border = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.Border) as DependencyObject;
            if (border != null)
            {
                var zoomBorder = border.GetChildOfType<ZoomBorder>();
                if (zoomBorder != null)
                {
                    // NOTE:
                    // According to this line, Dynamo performs zoom in/out with the position event triggered from.
                    // https://github.com/DynamoDS/Dynamo/blob/89c2be2103cc7880e20e5d7f6213ab9d57ae54db/src/DynamoCoreWPF/Controls/ZoomBorder.cs#L208

                    // In order to zoom with the position in the viewport center as the origin, location needs to be updated manually.
                    var viewModel = zoomBorder.DataContext as WorkspaceViewModel;
                    if (viewModel != null && ZoomToViewPortCenter(viewModel, zoomDelta, zoomStep))
                    {
                        // After the zoom, the view model's offset is set from the ZoomBorder's
                        // translate transform so both hold the same canvas position.
                        viewModel.SetCurrentOffsetCommand.Execute(zoomBorder.GetTranslateTransformOrigin());

                        // Fit current view to window bounds during zoom
                        if (viewModel.ResetFitViewToggleCommand.CanExecute(null))
                        {
                            viewModel.ResetFitViewToggleCommand.Execute(null);
                        }

                        return true;
                    }
                }
            }

            return false;
        }

        private bool ZoomToViewPortCenter(WorkspaceViewModel viewModel, double zoomDelta, double zoomStep)
        {
            // Dynamo.ViewModels.WorkspaceViewModel.OnRequestZoomToViewportCenter uses an internal class, ZoomEventArgs.
            // Internal class is not callable from the outer codes.
            BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;

            // If no non-public instance method of this name exists, the method returns false and
            // no zoom happens.
            var method = typeof(WorkspaceViewModel).GetMethod("OnRequestZoomToViewportCenter", flags);
            if (method != null)
            {
                // The address of `method.GetParameters()[1]` is not same with the address of `typeof(ClutchKeysViewExtension).Assembly.GetType("Dynamo.Models.ZoomEventArgs")`.
                // The references are not same to each other.
                // In order to cast to proper arguments, dynamically loading DynamoCore is needed.
                if (dynamoCoreAssembly == null)
                {
                    // The assembly is loaded on first use and kept for later zooms.
                    dynamoCoreAssembly = LoadDynamoCore();
                }

                if (dynamoCoreAssembly != null)
                {
                    // The order must match a non-public ZoomEventArgs constructor that takes a
                    // zoom value and a Point2D; CreateInstance returns null if the type is absent
                    // and throws if no constructor matches, and the mouse handlers' catch logs
                    // that.
                    object[] arguments = new object[]
                    {
                        zoomStep,    // ZoomEventArgs.Zoom
                        new Point2D()    // ZoomEventArgs.Point
                    };

                    object eventArgs = dynamoCoreAssembly.CreateInstance("Dynamo.Models.ZoomEventArgs", true, flags, null, arguments, null, null);
                    if (eventArgs != null)
                    {
                        // Invoked with the view model as the sender and the constructed event
                        // arguments.
                        method.Invoke(viewModel, new object[] { viewModel, eventArgs });
                        return true;
                    }
                }
            }

            return false;
        }

        private Assembly LoadDynamoCore()
        {
            // A bare file name resolves against the current working directory; the fallback joins
            // the folder resource by plain concatenation, so that resource must end with its own
            // separator.
            if (File.Exists(Properties.Resources.DynamoCoreDll))
            {
                return Assembly.LoadFrom(Properties.Resources.DynamoCoreDll);
            }
            else if (File.Exists(Properties.Resources.AliasDynamoCoreFolder + Properties.Resources.DynamoCoreDll))
            {
                return Assembly.LoadFrom(Properties.Resources.AliasDynamoCoreFolder + Properties.Resources.DynamoCoreDll);
            }
            else
            {
                logger.Error($"Failed to load DynamoCore.dll. Assembly location: {Assembly.GetExecutingAssembly().Location}");
                logger.Error($"Failed to load DynamoCore.dll. Entry assembly location: {Assembly.GetEntryAssembly().Location}");
                return null;
            }
        }

        private void Workspace_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only releases that end a drag zoom are consumed; other right clicks keep their
            // normal behaviour.
            if (isZooming)
            {
                isZooming = false;

                // Don't send the event to the origin.
                // Otherwise, context menu will appear after releasing.
                e.Handled = true;
            }
        }

        private bool IsAltShiftPressed()
        {
            // Alt and Shift must be on the same side: left Alt with right Shift returns false.
            return (Keyboard.IsKeyDown(Key.LeftAlt) && Keyboard.IsKeyDown(Key.LeftShift)) ||
                   (Keyboard.IsKeyDown(Key.RightAlt) && Keyboard.IsKeyDown(Key.RightShift));
        }

        /// <summary>
        /// Returns the first Viewport3DX below the background grid and caches it; while none is
        /// found it returns null and searches again on the next call.
        /// </summary>
        private Viewport3DX FindWatch3DView()
        {
            // Skip searching if watch3DView has already been found.
            if (watch3DView != null)
            {
                return watch3DView;
            }

            Grid backgroundGrid = viewLoadedParams.DynamoWindow.FindName(Properties.Resources.BackgroundGrid) as Grid;
            if (backgroundGrid != null)
            {
                watch3DView = backgroundGrid.GetChildOfType<Viewport3DX>();
            }

            return watch3DView;
        }
    }
}
