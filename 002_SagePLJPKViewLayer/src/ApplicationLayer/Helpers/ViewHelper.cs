using System.Windows;
using System.Windows.Threading;

namespace Sage.PL.JPK.ApplicationLayer.Helpers
{
    public static class ViewHelper
    {
        /// <summary>Closes the view: with closeWindow the window holding it closes, otherwise the view is hidden.</summary>
        public static void CloseView(FrameworkElement view, bool closeWindow)
        {
            Window window = Window.GetWindow(view);
            if (closeWindow && window != null)
                window.Close();
            else
                view.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>The dispatcher of the open JPK view.</summary>
    public static class DispatcherTool
    {
        public static Dispatcher Dispatcher { get; private set; }

        public static void Initialize(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        public static void Deinitialize()
        {
            Dispatcher = null;
        }
    }
}
