using DevExpress.Mvvm;
using System.ComponentModel;
using System.Windows;

namespace Sage.PL.JPK.ViewLayer.Windows
{
    /// <summary>
    /// A settings dialog whose buttons are its view model's DialogCommands: a button runs its command and
    /// closes the dialog unless the command cancels, with OK as the result of the Save button.
    /// </summary>
    public class SettingsWindow : Window
    {
        protected void DialogCommand_Click(object sender, RoutedEventArgs e)
        {
            var command = (UICommand)((FrameworkElement)sender).DataContext;
            var args = new CancelEventArgs();
            command.Command?.Execute(args);
            if (!args.Cancel)
                DialogResult = MessageBoxResult.OK.Equals(command.Id);
        }
    }
}
