// Stand-in for HelixToolkit.Wpf.SharpDX's 3D viewport and its commands. The renderer is not
// rebuilt: the control only holds the input bindings that the extension adds and removes.
using System.Windows.Controls;
using System.Windows.Input;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// The 3D viewport control.
    /// </summary>
    public class Viewport3DX : Control
    {
    }

    /// <summary>
    /// The viewport's camera commands, bound to mouse gestures.
    /// </summary>
    public static class ViewportCommands
    {
        public static RoutedCommand Pan { get; } = new RoutedCommand("Pan", typeof(ViewportCommands));

        public static RoutedCommand Zoom { get; } = new RoutedCommand("Zoom", typeof(ViewportCommands));

        public static RoutedCommand Rotate { get; } = new RoutedCommand("Rotate", typeof(ViewportCommands));
    }
}
