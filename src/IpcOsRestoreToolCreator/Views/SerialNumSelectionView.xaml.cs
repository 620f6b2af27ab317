/*
 * Forwards the page's two button clicks to the SerialNumSelectionViewModel held in DataContext,
 * awaiting the serial lookup.
 */
using IpcOsRestoreToolCreator.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IpcOsRestoreToolCreator.Views
{
    public partial class SerialNumSelectionView : UserControl
    {
        public SerialNumSelectionView()
        {
            InitializeComponent();
        }

        private SerialNumSelectionViewModel ViewModel => (SerialNumSelectionViewModel)DataContext;

        /// <summary>
        /// The handler is async void so it can await, and LookupSerial catches its own errors
        /// inside its try.
        /// </summary>
        private async void LookupSerial_Click(object sender, RoutedEventArgs e) => await ViewModel.LookupSerial();

        private void LoadValidationPage_Click(object sender, RoutedEventArgs e) => ViewModel.LoadValidationPage();
    }
}
