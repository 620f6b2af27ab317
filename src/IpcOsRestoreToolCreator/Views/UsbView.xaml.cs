/*
 * Forwards each button click on the USB page to the matching UsbViewModel method on the
 * DataContext. The long download, format, populate, checksum and deploy steps are awaited and
 * receive the clicked button as sender.
 */
using IpcOsRestoreToolCreator.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IpcOsRestoreToolCreator.Views
{
    public partial class UsbView : UserControl
    {
        public UsbView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext must be a UsbViewModel; this cast throws if another view model is bound.
        /// </summary>
        private UsbViewModel ViewModel => (UsbViewModel)DataContext;

        private void BrowseForDownloadPath_Click(object sender, RoutedEventArgs e) => ViewModel.BrowseForDownloadPath();

        private void RefreshUsbDrives_Click(object sender, RoutedEventArgs e) => ViewModel.RefreshUsbDrives();

        /// <summary>
        /// The long steps run as async void handlers, so the window stays responsive while each one
        /// awaits.
        /// </summary>
        private async void DownloadContent_Click(object sender, RoutedEventArgs e) => await ViewModel.DownloadContent(sender);

        private async void FormatUsbDrive_Click(object sender, RoutedEventArgs e) => await ViewModel.FormatUsbDrive(sender);

        private async void PopulateUsbDrive_Click(object sender, RoutedEventArgs e) => await ViewModel.PopulateUsbDrive(sender);

        private async void ChecksumUsbContent_Click(object sender, RoutedEventArgs e) => await ViewModel.ChecksumUsbContent(sender);

        private async void Deploy_Click(object sender, RoutedEventArgs e) => await ViewModel.Deploy(sender);

        private void ShowLogFiles_Click(object sender, RoutedEventArgs e) => ViewModel.ShowLogFiles();

        private void LoadValidationPage_Click(object sender, RoutedEventArgs e) => ViewModel.LoadValidationPage();
    }
}
