// Stand-in for the host program's workspace view model, zoom event arguments and 2D point
// (Dynamo.ViewModels, Dynamo.Models, Dynamo.Utilities). The host is a whole program that no
// registry serves; these are only the members the extension uses.
using System;
using System.Windows;
using System.Windows.Input;

using Dynamo.Models;

namespace Dynamo.ViewModels
{
    /// <summary>
    /// Keeps the workspace's zoom and offset.
    /// </summary>
    public class WorkspaceViewModel
    {
        public WorkspaceViewModel()
        {
            SetCurrentOffsetCommand = new DelegateCommand(offset => Offset = (Point)offset);
            ResetFitViewToggleCommand = new DelegateCommand(parameter => { });
        }

        public double Zoom { get; private set; } = 1.0;

        public Point Offset { get; private set; }

        public ICommand SetCurrentOffsetCommand { get; }

        public ICommand ResetFitViewToggleCommand { get; }

        /// <summary>
        /// Applies a zoom step about the viewport centre.
        /// </summary>
        private void OnRequestZoomToViewportCenter(object sender, ZoomEventArgs e)
        {
            Zoom += e.Zoom;
        }

        private class DelegateCommand : ICommand
        {
            private readonly Action<object> execute;

            public DelegateCommand(Action<object> execute)
            {
                this.execute = execute;
            }

            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => execute(parameter);
        }
    }
}

namespace Dynamo.Models
{
    using Dynamo.Utilities;

    /// <summary>
    /// A zoom step and the point it is made about.
    /// </summary>
    internal class ZoomEventArgs : EventArgs
    {
        internal ZoomEventArgs(double zoom, Point2D point)
        {
            Zoom = zoom;
            Point = point;
        }

        internal double Zoom { get; }

        internal Point2D Point { get; }
    }
}

namespace Dynamo.Utilities
{
    /// <summary>
    /// A point in the workspace.
    /// </summary>
    public class Point2D
    {
    }
}
