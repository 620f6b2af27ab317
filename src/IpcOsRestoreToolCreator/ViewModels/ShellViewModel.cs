using Caliburn.Micro;
using IpcOsRestoreToolCreator.Helpers;
using IpcOsRestoreToolCreator.Utils;
using MUDLibrary;
using Serilog;
using System.Diagnostics;
using System.Reflection;

namespace IpcOsRestoreToolCreator.ViewModels
{
    internal class ShellViewModel : Conductor<object>
    {
        public bool ProductionBuild { get; set; }

        public string DisplayTitle { get; set; }
        public UserConfigSettings UserSettings { get; set; }
        public static MUDSerialEntryModel MUDSerialObject { get; set; } = new MUDSerialEntryModel();

        public ShellViewModel()
        {
            UserSettings = UserConfigSettings.Instance;

            Log.Debug("ShellViewModel Started");

            Assembly assembly = Assembly.GetExecutingAssembly();
            // Must come before SetDisplayTitle, which reads ProductionBuild to decide on the
            // development suffix.
            ProductionBuild = DevOrProd.GetProductionOrDevelopment(assembly);
            SetDisplayTitle(assembly);

            //The 'key' is approximately 745 chars in length
            //500 seems like a reasonable 'test of the length' for a valid key
            if (UserSettings.ValidationToken?.Length > 500)
            {
                // Conductor<object> keeps one active item, so the USB page, activated last, is the
                // one left showing.
                LoadValidationPage();
                LoadUsbPage();
            }
            else
            {
                // A null token also lands here, since a null length compared with 500 is false.
                LoadSerialPage();
            }
        }

        private void SetDisplayTitle(Assembly assembly)
        {
            FileVersionInfo assemblyInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
            AssemblyDescriptionAttribute description = assembly.GetCustomAttribute<AssemblyDescriptionAttribute>();
            DisplayTitle = $"{description.Description} v{assemblyInfo.FileVersion}";
            if (!ProductionBuild)
            {
                DisplayTitle += " - DEVELOPMENT BUILD";
            }
        }

        public void LoadUsbPage()
        {
            Log.Debug("LoadUsbPage");
            //Load the ViewModel for the page to use as the data context
            ActivateItem(new UsbViewModel(UserSettings));
        }

        public void LoadValidationPage()
        {
            Log.Debug("LoadValidationPage");
            //Load the ViewModel for the page to use as the data context
            ActivateItem(new ValidationViewModel());
        }

        public void LoadSerialPage()
        {
            Log.Debug("LoadSerialPage");
            //Load the ViewModel for the page to use as the data context
            ActivateItem(new SerialNumSelectionViewModel());
        }
    }
}
