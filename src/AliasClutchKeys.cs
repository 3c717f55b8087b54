/*
 * Holds three fixed sets of mouse bindings for the 3D viewport, built once by the static
 * constructor: pan on middle click, rotate on left click and zoom on right click, each both bare
 * and with Alt+Shift held. The extension adds these exact instances to the viewport and later
 * removes them by the same references, so the lists must keep their instances.
 */
using System.Collections.Generic;
using System.Windows.Input;

using HelixToolkit.Wpf.SharpDX;

namespace ClutchKeysViewExtension
{
    public static class AliasClutchKeys
    {
        public static List<InputBinding> Pan { get; private set; }
        public static List<InputBinding> Zoom { get; private set; }
        public static List<InputBinding> Rotate { get; private set; }

        static AliasClutchKeys()
        {
            Pan = new List<InputBinding>
            {
                new MouseBinding(ViewportCommands.Pan, new MouseGesture(MouseAction.MiddleClick)),
                new MouseBinding(ViewportCommands.Pan, new MouseGesture(MouseAction.MiddleClick, ModifierKeys.Alt | ModifierKeys.Shift))
            };

            Rotate = new List<InputBinding>
            {
                new MouseBinding(ViewportCommands.Rotate, new MouseGesture(MouseAction.LeftClick)),
                new MouseBinding(ViewportCommands.Rotate, new MouseGesture(MouseAction.LeftClick, ModifierKeys.Alt | ModifierKeys.Shift))
            };

            Zoom = new List<InputBinding>
            {
                new MouseBinding(ViewportCommands.Zoom, new MouseGesture(MouseAction.RightClick)),
                new MouseBinding(ViewportCommands.Zoom, new MouseGesture(MouseAction.RightClick, ModifierKeys.Alt | ModifierKeys.Shift))
            };
        }
    }
}
