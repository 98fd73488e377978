using System.Windows;
using System.Windows.Threading;

namespace Sage.PL.JPK.ApplicationLayer.Helpers
{
    public static class ViewHelper
    {
        /// <summary>Closes the window holding the view: a dialog closes with the given result.</summary>
        public static void CloseView(FrameworkElement view, bool dialogResult)
        {
            Window window = view as Window ?? Window.GetWindow(view);
            if (window == null)
                return;

            try
            {
                window.DialogResult = dialogResult;
                return;
            }
            catch (System.InvalidOperationException)
            {
                // Not shown as a dialog: it is closed without a result.
            }
            window.Close();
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
