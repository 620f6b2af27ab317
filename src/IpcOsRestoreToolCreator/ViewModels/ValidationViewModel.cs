using Caliburn.Micro;
using MUDLibrary;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace IpcOsRestoreToolCreator.ViewModels
{
    internal class ValidationViewModel : Screen
    {
        private string _validationToken;
        private string _ipcInfo;

        public string ValidationToken
        {
            get { return _validationToken; }
            set
            {
                _validationToken = value;
                NotifyOfPropertyChange(() => ValidationToken);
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

        /// <summary>
        /// Revalidates the stored token silently, so a stored valid token fills IpcInfo without any
        /// dialog.
        /// </summary>
        public ValidationViewModel()
        {
            Log.Debug("ValidationViewModel Started");
            ValidateTheValidationToken(Utils.UserConfigSettings.Instance.ValidationToken, false);
        }

        private void ResetValidationToken()
        {
            ValidationToken = "Validation Code - (a long string of alphanumeric characters gets pasted here)";
        }

        public void PasteValidationToken()
        {
            //Test each pasted '-' delimited section until one is expandable by the MUD
            ValidateTheValidationToken(Clipboard.GetText(), true);
        }

        /// <summary>
        /// The candidate is split on '-' and each trimmed section is tried in order. The first
        /// section that expands is kept and saved. Text without '-' is tried as one section.
        /// </summary>
        private void ValidateTheValidationToken(string validationTokenCandidate, bool prompt)
        {
            if (!String.IsNullOrEmpty(validationTokenCandidate))
            {
                // Serial '-' '-' contract code is split into sections
                // A '-' is allowed to be searched in the clip board text
                List<String> sections = validationTokenCandidate.Split('-').Select(p => p.Trim()).ToList();
                foreach (var section in sections)
                {
                    try
                    {
                        // if the clip board text is a serial the validation token can be expalined 
                        ShellViewModel.MUDSerialObject = EncryptionLibrary.ValidationTokenClass.ExpandValidationToken(section);
                        if (ShellViewModel.MUDSerialObject != null)
                        {
                            // save the clip board string, set the UI and break out of the foreach loop
                            ValidationToken = section;
                            Utils.UserConfigSettings.Instance.ValidationToken = section;
                            Utils.UserConfigSettings.Instance.Save();
                            IpcInfo = ShellViewModel.MUDSerialObject.DisplayText();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("ERROR: Exception caught in ValidateTheValidationToken: '" + e.Message + "'");
                        Log.Error(e, "ValidateTheValidationToken");
                        // A throwing section resets the object, and the loop continues with the
                        // next section.
                        ShellViewModel.MUDSerialObject = null;
                    }
                }
            }

            //Failed to get a valid the MUD, so reset the validation token and ipc info
            if (ShellViewModel.MUDSerialObject == null)
            {
                // IpcInfo is cleared only for pasted input. The silent startup check leaves it
                // unchanged.
                if (prompt)
                {
                    MessageBox.Show("Validation Token is invalid:" + Environment.NewLine + "'" + validationTokenCandidate + "'.");
                    IpcInfo = "";
                }
                ResetValidationToken();
            }
        }

        /// <summary>
        /// The placeholder text is about 78 characters long, so after a reset this guard keeps the
        /// USB page disabled.
        /// </summary>
        public bool CanLoadUsbPage(string validationToken)
        {
            //The 'key' is approximately 745 chars in length
            //200 seems like a reasonable 'test of the length' for a valid key
            if(validationToken.Length > 200)
            {
                return true;
            }

            return false;
        }

        public void LoadUsbPage(string validationToken)
        {
            ((ShellViewModel)Parent).LoadUsbPage();
        }

        public void LoadSerialPage(string validationToken)
        {
            ((ShellViewModel)Parent).LoadSerialPage();
        }
    }
}
