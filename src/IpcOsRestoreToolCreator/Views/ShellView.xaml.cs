/*
 * Main window. While it is closing, the shell view model's CanClose answer decides whether the
 * close is cancelled.
 */
using IpcOsRestoreToolCreator.ViewModels;
using System.ComponentModel;
using System.Windows;

namespace IpcOsRestoreToolCreator.Views
{
    public partial class ShellView : Window
    {
        public ShellView()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            ((ShellViewModel)DataContext).CanClose(canClose => e.Cancel = !canClose);
        }
    }
}
