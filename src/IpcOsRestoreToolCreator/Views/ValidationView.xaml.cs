/*
 * Lets the token text box decide whether the USB page button is enabled. The paste and navigation
 * buttons hand the current token text to ValidationViewModel.
 */
using IpcOsRestoreToolCreator.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IpcOsRestoreToolCreator.Views
{
    public partial class ValidationView : UserControl
    {
        public ValidationView()
        {
            InitializeComponent();
        }

        private ValidationViewModel ViewModel => (ValidationViewModel)DataContext;

        /// <summary>
        /// The check runs again on each edit, so the button follows the token as it is typed or
        /// pasted.
        /// </summary>
        private void ValidationToken_TextChanged(object sender, TextChangedEventArgs e) =>
            LoadUsbPage.IsEnabled = ViewModel.CanLoadUsbPage(ValidationToken.Text);

        private void PasteValidationToken_Click(object sender, RoutedEventArgs e) => ViewModel.PasteValidationToken();

        private void LoadUsbPage_Click(object sender, RoutedEventArgs e) => ViewModel.LoadUsbPage(ValidationToken.Text);

        private void LoadSerialPage_Click(object sender, RoutedEventArgs e) => ViewModel.LoadSerialPage(ValidationToken.Text);
    }
}
