// Stand-in for the host program's workspace view and zoom border (Dynamo.Views,
// Dynamo.Controls). The host is a whole program that no registry serves.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dynamo.Views
{
    /// <summary>
    /// The host's 2D workspace view.
    /// </summary>
    public class WorkspaceView : UserControl
    {
    }
}

namespace Dynamo.Controls
{
    /// <summary>
    /// The border inside the workspace view that pans and zooms its child.
    /// </summary>
    public class ZoomBorder : Border
    {
        /// <summary>
        /// Returns the translation of the child's render transform.
        /// </summary>
        public Point GetTranslateTransformOrigin()
        {
            var transform = Child == null ? Matrix.Identity : Child.RenderTransform.Value;
            return new Point(transform.OffsetX, transform.OffsetY);
        }
    }
}
