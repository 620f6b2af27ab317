/*
 * Drives the serial number page. The serial number lives in the shared user settings and is saved
 * on every change. A lookup against the manufacturing database fills IpcInfo with the record's
 * display text, and the shell handles moving on to the validation page.
 */
using Caliburn.Micro;
using IpcOsRestoreToolCreator.Utils;
using MUDLibrary;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace IpcOsRestoreToolCreator.ViewModels
{
    internal class SerialNumSelectionViewModel : Screen
    {
        private string _ipcInfo;

        public string SerialNumber
        {
            get { return UserConfigSettings.Instance.SerialNumber; }
            // Every set writes the settings file, so a bound text box saves on each edit.
            set
            {
                UserConfigSettings.Instance.SerialNumber = value;
                UserConfigSettings.Instance.Save();
                NotifyOfPropertyChange(() => SerialNumber);
            }
        }

        public string IpcInfo
        {
            get { return _ipcInfo; }
            set
            {
                _ipcInfo = value;
                NotifyOfPropertyChange(() => IpcInfo);
            }
        }

        public SerialNumSelectionViewModel()
        {
            Log.Debug("SerialNumSelectionViewModel Started");
        }

        public async Task LookupSerial()
        {
            try
            {
                var mudSerialEntry = await new MUDDataAccess().LookupSerial(SerialNumber, null);
                // A null entry means the serial is unknown, and IpcInfo then says so instead of
                // staying blank.
                IpcInfo = mudSerialEntry == null
                    ? "Serial Number '" + SerialNumber + "' was not found."
                    : mudSerialEntry.DisplayText();
            }
            catch (Exception e)
            {
                // On any failure IpcInfo keeps its earlier text, and the error is both shown and
                // logged.
                MessageBox.Show("ERROR: Exception caught in LookupSerial: '" + e.Message + "'");
                Log.Error(e, "LookupSerial");
            }
        }

        /// <summary>
        /// Parent must be the ShellViewModel conducting this screen; any other parent throws
        /// InvalidCastException.
        /// </summary>
        public void LoadValidationPage()
        {
            ((ShellViewModel)Parent).LoadValidationPage();
        }
    }
}
