// Stand-in for the host program's view extension types (Dynamo.Wpf.Extensions). The host is a
// whole program that no registry serves; these are only the members the extension uses.
using System.Windows;

namespace Dynamo.Wpf.Extensions
{
    /// <summary>
    /// A view extension that the host creates and calls at start-up, once its window is loaded,
    /// and at shutdown.
    /// </summary>
    public interface IViewExtension
    {
        string UniqueId { get; }

        string Name { get; }

        void Startup(ViewStartupParams p);

        void Loaded(ViewLoadedParams p);

        void Shutdown();
    }

    /// <summary>
    /// What the host hands a view extension at start-up.
    /// </summary>
    public class ViewStartupParams
    {
    }

    /// <summary>
    /// What the host hands a view extension once its window is loaded.
    /// </summary>
    public class ViewLoadedParams
    {
        public ViewLoadedParams(Window dynamoWindow)
        {
            DynamoWindow = dynamoWindow;
        }

        /// <summary>
        /// The host's main window.
        /// </summary>
        public Window DynamoWindow { get; }
    }
}
