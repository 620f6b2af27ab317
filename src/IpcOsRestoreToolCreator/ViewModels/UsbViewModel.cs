/*
 * Downloads restore-tool files to a local folder, checks them against MD5 lists, then formats and
 * fills a chosen USB drive and checks the copied files again. The button handlers DownloadContent,
 * FormatUsbDrive, PopulateUsbDrive, ChecksumUsbContent and Deploy raise TaskInProgress when they
 * start and lower it when they return, and that counter gates the Can* properties the view binds
 * to buttons. Deploy runs format and then populate, and populate runs the extracted-checksum pass
 * itself. Progress<T> callbacks append timestamped lines to StatusStrings, which are joined into
 * DisplayStatusString. The SelectedUsbDrive setter decides whether formatting is forced.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Caliburn.Micro;
using UploadDownloadLibrary;
using Win32 = Microsoft.Win32;
using System.Diagnostics;
using MUDLibrary;
using System.Windows.Controls;
using IpcOsRestoreToolCreator.Utils;
using System.Windows;
using Serilog;
using System.Linq;
using System.Threading.Tasks;

namespace IpcOsRestoreToolCreator.ViewModels
{
	/// <summary>
	/// Parent must be a ShellViewModel because LoadValidationPage casts it. The static
	/// ShellViewModel.MUDSerialObject must be filled before construction, because the constructor
	/// and drive selection read it.
	/// </summary>
	public class UsbViewModel : Screen
	{
		/// <summary>
		/// WriteInfoFile appends to this file at the data partition root, so each populate adds
		/// another block of text and does not replace the old one.
		/// </summary>
		private const string InfoFileName = "RestoreToolInfo.txt";
		readonly UserConfigSettings UserSettings;
		private string _downloadPath;

		/// <summary>
		/// This is a counter rather than a flag so that nested work keeps the buttons disabled. For
		/// example, Deploy takes it to 1, FormatUsbDrive takes it to 2 and back to 1, and the
		/// buttons re-enable only when Deploy brings it to 0.
		/// </summary>
		private int _taskInProgress = 0;

		public string DownloadPath
		{
			get
			{
				return _downloadPath;
			}
			set
			{
				_downloadPath = value;
				// During construction ListOfFilesToDownload is still null, so this call only
				// stores and saves the path in the settings.
				UpdateDownloadPath(value);
				NotifyOfPropertyChange(() => DownloadPath);
			}
		}
		public bool DownloadConfirmed { get; set; }
		/// <summary>
		/// GetDriveLetter sets this to the same value as DataDriveLetter, so boot and data checks
		/// both look at one partition.
		/// </summary>
		public string BootDriveLetter { get; set; }
		public string DataDriveLetter { get; set; }

		// We need to be able to track multiple in process tasks combined with Download -> USB creation
		public bool TaskInProgress
		{
			get
			{
				return _taskInProgress > 0;
			}

			// Assigning true increments the counter and assigning false decrements it. Every true
			// must be paired with a false on every return path, or the buttons stay disabled.
			set
			{
				if (value == true)
				{
					_taskInProgress++;
				}
				else
				{
					_taskInProgress--;
				}

				Log.Debug("TaskInprocess count: {_taskInProcess}", _taskInProgress);

				// Each Can* property that reads TaskInProgress is raised again, so Caliburn.Micro
				// re-evaluates the enabled state of the bound buttons.
				NotifyOfPropertyChange(() => CanBrowseForDownloadPath);
				NotifyOfPropertyChange(() => CanRefreshUsbDrives);
				NotifyOfPropertyChange(() => CanLoadSerialPage);
				NotifyOfPropertyChange(() => CanDownloadContent);
				NotifyOfPropertyChange(() => CanFormatUsbDrive);
				NotifyOfPropertyChange(() => CanPopulateUsbDrive);
				NotifyOfPropertyChange(() => CanChecksumUsbContent);
				NotifyOfPropertyChange(() => CanDeploy);
				NotifyOfPropertyChange(() => CanLoadValidationPage);
			}
		}
		/// <summary>
		/// CanClose reads these two flags only to build its warning text. Neither one raises a
		/// change notification.
		/// </summary>
		public bool DownloadInProgress { get; set; }
		public bool DeployInProgress { get; set; }

		// BindableCollection+Collection get "CanX" treatment because they are bound to buttons in the view.
		public bool CanBrowseForDownloadPath { get { return !TaskInProgress; } }
		/// <summary>
		/// Caliburn.Micro binds each CanX property to the enabled state of the control that invokes
		/// method X.
		/// </summary>
		public bool CanRefreshUsbDrives { get { return !TaskInProgress; } }
		public bool CanLoadSerialPage { get { return !TaskInProgress; } }
		public bool CanDownloadContent { get { return !TaskInProgress; } }
		public bool CanFormatUsbDrive { get { return IsUsbDriveSelected && !TaskInProgress; } }
		public bool CanPopulateUsbDrive { get { return IsUsbDriveSelected && !TaskInProgress; } }
		public bool CanChecksumUsbContent { get { return IsUsbDriveSelected && !TaskInProgress; } }
		/// <summary>
		/// Deploy also needs DownloadConfirmed, which becomes true only after the downloaded
		/// checksums have verified.
		/// </summary>
		public bool CanDeploy { get { return IsUsbDriveSelected && !TaskInProgress && DownloadConfirmed; } }
		public bool CanLoadValidationPage { get { return !TaskInProgress; } }

		public bool IsUsbDriveSelected { get { return SelectedUsbDrive != null; } }

		// For Detect Usb Drive window:
		public Visibility FormatUsbDriveIsVisible { get => Visibility.Collapsed; }


		private bool _requireFormat;
		/// <summary>
		/// Becomes true when the selected drive has no data partition letter or too little free
		/// space. It then forces FormatCheckBox on and, through CanFormatCheckBox, locks it.
		/// </summary>
		public bool RequireFormat
		{
			get
			{
				return _requireFormat;
			}
			set
			{
				_requireFormat = value;
				// Either branch overwrites the user's checkbox choice, so a drive that is already
				// usable resets the checkbox to unchecked.
				if (_requireFormat == true)
				{
					FormatCheckBox = true;
				}
				else
				{
					FormatCheckBox = false;
				}
				NotifyOfPropertyChange(() => CanFormatCheckBox);

			}
		}

		private bool _formatCheckBox;
		public bool FormatCheckBox
		{
			get
			{
				return _formatCheckBox;
			}
			set
			{
				_formatCheckBox = value;
				NotifyOfPropertyChange(() => FormatCheckBox);
			}
		}

		/// <summary>
		/// The user can edit the checkbox only while a drive is selected and formatting is not
		/// forced.
		/// </summary>
		public bool CanFormatCheckBox
		{
			get
			{
				if (RequireFormat)
				{
					return false;
				}
				else
				{
					return IsUsbDriveSelected;
				}
			}
		}

		/// <summary>
		/// Window is closing, see if we need to confirm
		/// </summary>
		/// <param name="callback"></param>
		public override void CanClose(Action<bool> callback)
		{
			// The user is asked only while the task counter is positive. Any answer other than Yes
			// keeps the window open.
			bool shouldClose = true;
			if (TaskInProgress)
			{
				string message = "Task in process. Are you sure you want to exit?" + Environment.NewLine;
				if (DownloadInProgress)
				{
					message += "Download progress will be preserved.";
				}
				if (DeployInProgress)
				{
					// We only know to format/populate or not. The rest are idempotent
					message += "Deploy will start over next time.";
				}
				if (MessageBox.Show(message, "Exit LannoRel OS Download Tool", MessageBoxButton.YesNo) != MessageBoxResult.Yes) { shouldClose = false; }
			}

			// silently call callback without issue
			callback(shouldClose);
		}

		// Text
		private string _displayStatusString;
		public string DisplayStatusString
		{
			get
			{
				return _displayStatusString;
			}
			set
			{
				_displayStatusString = value;
				NotifyOfPropertyChange(() => DisplayStatusString);
			}
		}

		/// <summary>
		/// Holds the file list and its local download path. UpdateDownloadPath keeps
		/// LocalDownloadPath in step with DownloadPath.
		/// </summary>
		private FileLocations ListOfFilesToDownload { get; set; }

		public string IpcDescription { get; set; }

		private UsbDrive _selectedUsbDrive;
		/// <summary>
		/// Remembers the disk index of the last non-null selection. It is kept when the selection
		/// becomes null, so RefreshUsbDrives can pick the same physical disk again.
		/// </summary>
		private uint _selectedUsbDriveNumber;

		public UsbDrive SelectedUsbDrive
		{
			get
			{
				return _selectedUsbDrive;
			}
			set
			{
				Log.Debug("SelectedUsbDrive is being set to {value}", value);
				_selectedUsbDrive = value;
				// A non-null drive goes through CheckIfUsablyFormatted, which calls
				// GetDriveLetter. Selecting a drive therefore also sets the drive-letter
				// properties and can add a status line.
				if (value != null)
				{
					_selectedUsbDriveNumber = value.DriveIndex;
					if (CheckIfUsablyFormatted())
					{
						RequireFormat = false;
					}
					else
					{
						RequireFormat = true;
					}
				}
				else
				{
					// Clearing the selection unchecks the format box but leaves RequireFormat as
					// it was.
					FormatCheckBox = false;
				}

				NotifyOfPropertyChange(() => SelectedUsbDrive);
				NotifyOfPropertyChange(() => CanFormatUsbDrive);
				NotifyOfPropertyChange(() => CanPopulateUsbDrive);
				NotifyOfPropertyChange(() => CanChecksumUsbContent);
				NotifyOfPropertyChange(() => CanDeploy);
				NotifyOfPropertyChange(() => IsUsbDriveSelected);
				NotifyOfPropertyChange(() => CanFormatCheckBox);

				Log.Debug("SelectedUsbDrive is was set to: UsbDrive:{value}, Index:{index}", _selectedUsbDrive, _selectedUsbDriveNumber);
			}
		}


		/// <summary>
		/// RefreshUsbDrives replaces this collection as a whole, so the view learns of it through a
		/// property-change notification rather than through collection events.
		/// </summary>
		public BindableCollection<UsbDrive> ListofUsbDrives { get; set; } = new BindableCollection<UsbDrive>();

		public int ProgressBarPercentage { get; set; }

		/// <summary>
		/// Each entry starts with a timestamp. The list itself raises no notifications, and the
		/// view sees it only through DisplayStatusString.
		/// </summary>
		public List<string> StatusStrings { get; set; } = new List<string>();


		/// <summary>
		/// This is that start of the UsbViewModel Chain
		/// </summary>
		/// <param name="userSettings"></param>
		public UsbViewModel(UserConfigSettings userSettings)
		{
			// UserSettings must be assigned before DownloadPath, because the DownloadPath setter
			// saves the new path through it.
			UserSettings = userSettings;
			DownloadPath = UserSettings.DownloadPath;

			ListOfFilesToDownload = new FileLocations(UserSettings.DownloadPath);
			Log.Debug("UsbViewModel Started");
			// Drive selection here already calls CheckIfUsablyFormatted, which reads
			// MUDSerialObject.TotalFileSizeInMB. It runs before the file list is added.
			RefreshUsbDrives();

			// This allows the USB drive model to be modified, but it won't break the Shell view model
			ListOfFilesToDownload.AddFilesToDownload(ShellViewModel.MUDSerialObject.FilesToDownload);

			IpcDescription = ShellViewModel.MUDSerialObject.ShortDisplayText();
		}


		/// <summary>
		/// The sender must be a Button, or the cast throws. Its label is swapped while the method
		/// runs and restored at the end. The method returns the checksum result: the checksum pass
		/// runs even after a failed download, and DownloadConfirmed depends only on that pass.
		/// </summary>
		public async Task<bool> DownloadContent(object sender)
		{
			Button theButton = (Button)sender;
			object oldContent = theButton.Content;
			theButton.Content = "Downloading";

			TaskInProgress = true;
			DownloadInProgress = true;

			StatusStrings.Clear();
			UpdateStatusStrings("Begin Downloading files", DateTime.Now);
			// Progress<T> captures the UI synchronization context it was created on, so
			// ReportWinSCPProgress runs on the UI thread and can touch StatusStrings.
			var progress = new Progress<WinScpStatusReport>();
			progress.ProgressChanged += ReportWinSCPProgress;
			DownloadDataAccess MyDownloader = new DownloadDataAccess(progress);

			// This check and the path check below only add a status line, and the download call
			// follows in every case.
			if (ListOfFilesToDownload == null || ListOfFilesToDownload.FilesToDownload == null ||
				ListOfFilesToDownload.FilesToDownload.Count == 0)
			{
				UpdateStatusStrings("No file list to download.", DateTime.Now);
			}

			if (string.IsNullOrEmpty(ListOfFilesToDownload.LocalDownloadPath))
			{
				UpdateStatusStrings("No Download Path specified.", DateTime.Now);
			}
			UpdateStatusStrings("Downloading Files to: '" + ListOfFilesToDownload.LocalDownloadPath + "'");

			var success = await MyDownloader.DownloadFiles(ListOfFilesToDownload, ShellViewModel.MUDSerialObject.AuthenticationToken);

			if (!success)
			{
				UpdateStatusStrings("Downloading files: Failed", DateTime.Now);

				// When the download fails, the token's age is checked so the status can explain an
				// expired authentication.
				if (ShellViewModel.MUDSerialObject.IsValidationTokenExpired())
				{
					ShellViewModel.MUDSerialObject.AgeOfValidationToken();
					UpdateStatusStrings("The ValidationToken's Authentication has expired. It is only valid for 7 days.");
				}
			}
			else
			{
				UpdateStatusStrings("Downloading files: Success", DateTime.Now);
				ReportProgressPercent(null, 100);
			}


			UpdateStatusStrings("Finished Downloading files", DateTime.Now);

			var checksumsVerified = await VerifyDownloadedMd5Checksums();
			if (checksumsVerified == true)
			{
				DownloadConfirmed = true;

				NotifyOfPropertyChange(() => DownloadConfirmed);
			}

			DownloadInProgress = false;
			TaskInProgress = false;

			theButton.Content = oldContent;

			return checksumsVerified;
		}

		/// <summary>
		/// Returns false when there is no file list or it holds no MD5 files. Otherwise each MD5
		/// file is resolved to its local path and checked with per-line status output, and the
		/// results are combined.
		/// </summary>
		private async Task<bool> VerifyDownloadedMd5Checksums()
		{
			UpdateStatusStrings("Verifying Downloaded MD5 checksums");

			var output = false;
			if (ListOfFilesToDownload != null)
			{
				var LibraryMd5FilesToVerify = ListOfFilesToDownload.GetMd5Files();

				if (LibraryMd5FilesToVerify == null || LibraryMd5FilesToVerify.Count == 0)
				{
					UpdateStatusStrings("ERROR Checksum File is not in the list!");
					output = false;
				}
				else
				{
					bool success = true;

					var fileNum = 0;
					var md5FileCount = LibraryMd5FilesToVerify.Count;

					foreach (var libraryMd5 in LibraryMd5FilesToVerify)
					{
						UpdateStatusStrings("Verifying Downloaded MD5 checksums '" + libraryMd5.FileName + "'");

						// fileNum is post-incremented, so with 4 MD5 files the bar shows 0, 25, 50
						// and 75, and then 100 after the loop.
						var percent = fileNum++ * 100 / md5FileCount;
						ReportProgressPercent(null, percent);

						var checksumFolderPath = ListOfFilesToDownload.GetLocalDownloadPathForFile(libraryMd5);

						// The non-short-circuit & runs every remaining MD5 file even after one has
						// failed, so every mismatch gets reported.
						success = success & await VerifyMd5ChecksumsFromMd5File(checksumFolderPath, true);
					}

					ReportProgressPercent(null, 100);
					output = success;
				}
			}

			UpdateStatusStrings("Verify Downloaded MD5 checksums: " + (output ? "Verified" : "Failed"));
			return output;
		}

		/// <summary>
		/// Checks *.md5 files at the boot root and anywhere under RestoreTool on the data
		/// partition. The path is built by string concatenation, so dataDriveLetter must end with a
		/// separator. Any exception, such as a missing RestoreTool folder, makes the result false.
		/// </summary>
		private async Task<bool> VerifyExtractedMd5Checksums(string bootDriveLetter, string dataDriveLetter)
		{
			bool output = true;

			UpdateStatusStrings("Verifying Extracted MD5 checksums");

			try
			{
				var checksumFilePaths = Directory.GetFiles(bootDriveLetter ?? "", "*.md5");

				var RestoreToolChecksumFiles = Directory.GetFiles((dataDriveLetter + "RestoreTool\\"), "*.md5", SearchOption.AllDirectories);

				var fileNum = 0;
				// When both counts are zero neither loop runs, so the division below never sees a
				// zero count.
				var checksumFileCount = checksumFilePaths.Count() + RestoreToolChecksumFiles.Count();

				foreach (var checksumFile in checksumFilePaths)
				{
					// For example, 2 boot files and 3 RestoreTool files give 0, 20, 40, 60 and 80,
					// and then 100 after the loops.
					var percent = fileNum++ * 100 / checksumFileCount;
					ReportProgressPercent(null, percent);
					UpdateStatusStrings("Info: verifying Boot Checksums '" + checksumFile + "'");
					output = output & await VerifyMd5ChecksumsFromMd5File(checksumFile, false);
				}

				foreach (var checksumFile in RestoreToolChecksumFiles)
				{
					var percent = fileNum++ * 100 / checksumFileCount;
					ReportProgressPercent(null, percent);
					if (checksumFile.ToUpper().Contains("IMAGES"))
					{
						UpdateStatusStrings("Info: verifying Image Checksum '" + checksumFile + "'");
					}
					else
					{
						UpdateStatusStrings("Info: verifying RestoreTool Checksums '" + checksumFile + "'");
					}
					output = output & await VerifyMd5ChecksumsFromMd5File(checksumFile, false);
				}

				ReportProgressPercent(null, 100);
			}
			catch (Exception e)
			{
				UpdateStatusStrings("ERROR: Exception caught in VerifyExtractedMd5Checksums: '" + e.Message + "'");
				output = false;
			}



			UpdateStatusStrings("Verify Extracted MD5 checksums: " + (output ? "Verified" : "Failed"));

			return output;
		}

		/// <summary>
		/// Each line is read as a hash, a space, and a file name that may start with '*'. Lines
		/// containing MD5 or PXM in any case are skipped. A kept line with no space makes index [1]
		/// throw, and the catch then fails the whole file.
		/// </summary>
		private async Task<bool> VerifyMd5ChecksumsFromMd5File(string checksumFile, bool displayEachFile)
		{
			bool output = true;

			var checksumFolderPath = Path.GetDirectoryName(checksumFile);

			try
			{
				var checksumLines = File.ReadAllLines(checksumFile);

				foreach (var checksumLine in checksumLines)
				{
					if (!checksumLine.ToUpper().Contains("MD5") && !checksumLine.ToUpper().Contains("PXM"))
					{
						var checksumPair = checksumLine.Split(' ');
						if (displayEachFile)
						{
							UpdateStatusStrings("Info: verifying Checksum: '" + checksumPair[0] + "'; '" + checksumPair[1] + "'");
						}
						var md5Hash = checksumPair[0];
						var md5FileName = checksumPair[1].Trim('*');

						// The check is case-sensitive. A matching name such as "Images/os.img" is
						// reduced to "os.img", so the file is looked up next to the MD5 file and
						// not in a subfolder.
						if (md5FileName.Contains("Images"))
						{
							md5FileName = Path.GetFileName(md5FileName);
						}

						// 32 is the number of hex digits in a 128-bit MD5 hash. Only the length is
						// checked here.
						if (md5Hash.Length != 32)
						{
							//Hack to detect that a valid hash was not found
							UpdateStatusStrings("WARNING: Invalid MD5 Hash: '" + md5Hash + "'");
							output = false;
						}
						else
						{
							var md5FileFullPath = Path.Combine(checksumFolderPath, md5FileName);

							// Hashing runs on the thread pool so the UI stays responsive, and the
							// continuation resumes on the UI context.
							var md5Result = await Task.Run(() => MD5Checker.VerifyMd5Hash(md5FileFullPath, md5Hash));

							if (!md5Result)
							{
								UpdateStatusStrings("Hash mismatch on " + md5FileName + ".");
								output = false;
							}
						}

					}
				}
			}
			catch (Exception e)
			{
				UpdateStatusStrings("ERROR: Exception caught in VerifyMd5ChecksumsFromMd5File: '" + e.Message + "'");
				output = false;
			}

			return output;
		}

		/// <summary>
		/// Returns false and adds a status line when no drive is selected. Otherwise it copies the
		/// drive's data partition letter into both letter properties and succeeds when that letter
		/// is non-empty.
		/// </summary>
		public bool GetDriveLetter()
		{
			Log.Debug("GetDriveLetter");

			var success = false;

			if (SelectedUsbDrive == null)
			{
				UpdateStatusStrings("GetDriveLetter: No USB Drive Selected");
				return success;
			}

			DataDriveLetter = SelectedUsbDrive.GetDataDriveLetter;
			Log.Debug("GetDriveLetter: Data:{DataDriveLetter}");
			BootDriveLetter = DataDriveLetter;

			if (String.IsNullOrEmpty(DataDriveLetter))
			{
				Log.Debug("GetDriveLetter: Did not find Restore Partition: '{DataDriveLetter};", DataDriveLetter);
			}
			else
			{
				Log.Information("GetDriveLetter: Data:{DataDriveLetter}", DataDriveLetter);
				success = true;
			}

			return success;
		}

		/// <summary>
		/// A one-argument overload, called from the view with only the sender. It always clears the
		/// status lines first.
		/// </summary>
		public async Task<int> FormatUsbDrive(object sender)
		{
			return await FormatUsbDrive(sender, true);
		}

		/// <summary>
		/// Returns 0 on success, -2 for a drive that is too small, or otherwise the code from
		/// FormatPartitionTask. The size check runs even when formatting is skipped, so a too-small
		/// drive still makes Deploy stop.
		/// </summary>
		public async Task<int> FormatUsbDrive(object sender, bool clearStatusStrings)
		{
			int output = 0;
			Button theButton = (Button)sender;

			object oldContent = theButton.Content;
			theButton.Content = "Formatting";
			TaskInProgress = true;

			if (clearStatusStrings)
			{
				StatusStrings.Clear();
			}
			if (FormatCheckBox == false)
			{
				UpdateStatusStrings("Skipping Formatting USB Drive.");
			}

			// The drive's total size must be at least the files plus 500 MB. For example, 3000 MB
			// of files needs a drive of 3500 MB or more.
			int spaceRequired = ShellViewModel.MUDSerialObject.TotalFileSizeInMB + 500;
			if (SelectedUsbDrive.TotalDriveSizeInMB < spaceRequired)
			{
				UpdateStatusStrings(string.Format("Invalid USB Drive selected (Too small): '{0}', {1}GB", SelectedUsbDrive.DriveLetter, SelectedUsbDrive.TotalDriveSizeInGB));
				output = -2;
			}


			if (output == 0 && FormatCheckBox == true)
			{
				UpdateStatusStrings("Formatting USB Drive");

				var progress = new Progress<string>();
				progress.ProgressChanged += ReportPopulateProgress;

				output = await USBLogic.FormatPartitionTask(DownloadPath, SelectedUsbDrive, progress);

				UpdateStatusStrings("Done Formatting USB Drive: " + ((output == 0) ? "Success" : "Fail"));
			}

			// The counter is lowered before the delay and rescan. RefreshUsbDrives raises and
			// lowers it again on its own.
			theButton.Content = oldContent;
			TaskInProgress = false;
			UpdateStatusStrings("Sleeping for 5 seconds");

			await Task.Delay(5000);

			// The rescan reselects the drive by its remembered index, which re-evaluates
			// RequireFormat against the partition just created.
			RefreshUsbDrives();

			return output;
		}

		/// <summary>
		/// A drive counts as usable when it has a data partition letter and its free space is
		/// strictly greater than TotalFileSizeInMB. Unlike FormatUsbDrive, this check adds no 500
		/// MB margin.
		/// </summary>
		private bool CheckIfUsablyFormatted()
		{
			bool output = false;

			if (GetDriveLetter() == true)
			{
				var spaceRequired = ShellViewModel.MUDSerialObject.TotalFileSizeInMB;

				if (SelectedUsbDrive.TotalFreeSpaceInMB > spaceRequired)
				{
					output = true;
				}
			}

			return output;
		}

		/// <summary>
		/// Only verifies content already on the drive and does not download or copy anything. It
		/// fails early, with an explanatory status line, when no data partition letter is found.
		/// </summary>
		public async Task<bool> ChecksumUsbContent(object sender)
		{
			bool output = false;
			Button theButton = (Button)sender;

			object oldContent = theButton.Content;
			theButton.Content = "Verifying Checksums on USB Drive";
			TaskInProgress = true;

			StatusStrings.Clear();
			output = GetDriveLetter();

			if (output == true)
			{
				output = await VerifyExtractedMd5Checksums(BootDriveLetter, DataDriveLetter);
			}
			else
			{
				UpdateStatusStrings("Selected USB Drive is not in the expected state, or the wrong USB Drive is selected.");
			}

			TaskInProgress = false;

			theButton.Content = oldContent;

			return output;
		}



		public async Task<bool> PopulateUsbDrive(object sender)
		{
			return await PopulateUsbDrive(sender, true);
		}

		/// <summary>
		/// Deploy passes false for clearStatusStrings so the formatting log stays visible. The info
		/// file is written before the copy, and the result combines the copy with the
		/// extracted-checksum pass.
		/// </summary>
		public async Task<bool> PopulateUsbDrive(object sender, bool clearStatusStrings = true)
		{
			bool output = false;
			Button theButton = (Button)sender;

			object oldContent = theButton.Content;
			theButton.Content = "Populating USB Drive";

			TaskInProgress = true;
			UpdateStatusStrings("Populate USB Drive");

			if (clearStatusStrings)
			{
				StatusStrings.Clear();
			}

			output = GetDriveLetter();
			if (output == false)
			{
				UpdateStatusStrings("Populate USB Drive: GetDriveLetter failed");
			}

			var progress = new Progress<string>();
			progress.ProgressChanged += ReportPopulateProgress;
			var progressbar = new Progress<int>();
			progressbar.ProgressChanged += ReportProgressPercent;

			if (output == true)
			{
				WriteInfoFile(DataDriveLetter, ShellViewModel.MUDSerialObject);
				output = await USBLogic.PopulateUsbDriveTask(ListOfFilesToDownload, BootDriveLetter, DataDriveLetter, progress, progressbar);
			}

			if (output == true)
			{
				output = await VerifyExtractedMd5Checksums(BootDriveLetter, DataDriveLetter);
			}
			else
			{
				UpdateStatusStrings("Populate USB Drive: Failed");
			}

			TaskInProgress = false;

			theButton.Content = oldContent;

			return output;
		}

		/// <summary>
		/// The DataDriveLetter parameter hides the property of the same name, so the file goes
		/// wherever the caller points. Each call appends the serial number, creation time, order
		/// key, device type and OS type.
		/// </summary>
		private void WriteInfoFile(string DataDriveLetter, MUDSerialEntryModel mudInfo)
		{
			var filepath = Path.Combine(DataDriveLetter, InfoFileName);

			var MUDInfo = "This RestoreTool was generated for IPC Serial Number: " + mudInfo.SN + Environment.NewLine +
			              String.Format("USB Restore Tool Created on: {0}{1}", DateTime.Now, Environment.NewLine) +
			              "OrderKey: " + mudInfo.Orderkey + Environment.NewLine +
			              "IPC Type: " + mudInfo.Article_Description + Environment.NewLine +
			              "OS Type: " + mudInfo.OS_Description + Environment.NewLine + Environment.NewLine;

			File.AppendAllText(filepath, MUDInfo);
		}

		/// <summary>
		/// The counter is raised before confirmation and lowered at the end, so it stays positive
		/// across the nested format and populate calls.
		/// </summary>
		public async Task<bool> Deploy(object sender)
		{
			TaskInProgress = true;
			DeployInProgress = true;

			bool output = false;

			if (ConfirmBeforeDeploy() == true)
			{
				// Populate runs only when format returns 0, which covers both a successful format
				// and a skipped format on a drive that is large enough.
				int result = await FormatUsbDrive(sender, true);
				if (result == 0)
				{
					output = await PopulateUsbDrive(sender, false);
				}
				else
				{
					UpdateStatusStrings("USB Drive format failed.\nPlease format the drive as FAT32 and give it the label 'IPCRESTORE'.");
				}

				if (output)
				{
					UpdateStatusStrings("USB Drive is populated. Please Eject and then remove the USB drive.");
				}
				else
				{
					UpdateStatusStrings("USB Drive Create failed.");
				}
			}
			else
			{
				UpdateStatusStrings("USB Drive Create cancelled.");
			}

			DeployInProgress = false;
			TaskInProgress = false;

			return output;
		}

		/// <summary>
		/// MessageBoxResult.No is the default button, so pressing Enter cancels. The warning text
		/// depends on whether the format box is checked.
		/// </summary>
		private bool ConfirmBeforeDeploy()
		{
			bool output = false;
			string message = FormatCheckBox ? "Warning! This USB drive will be erased, and all content lost!"
				: "Info: Files will be added to existing drive contents.";
			message += "\t " +
					   SelectedUsbDrive.ShortDescription + " " +
					   Environment.NewLine +
					   Environment.NewLine +
					   Environment.NewLine +
					   Environment.NewLine +
					   "Deploy OS Restore Tool to selected USB drive?";

			if (MessageBox.Show(
				message,
				"Deploy OS Restore Tool",
				MessageBoxButton.YesNo,
				MessageBoxImage.Exclamation,
				MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				output = true;
			}

			return output;
		}

		/// <summary>
		/// Rescans the physical USB drives. It reselects the drive whose DriveIndex matches the
		/// remembered one, otherwise the first drive, or leaves nothing selected when none are
		/// found.
		/// </summary>
		public void RefreshUsbDrives()
		{
			try
			{
				TaskInProgress = true;
				Log.Debug("RefreshUsbDrives");
				// The index is read before the selection is set to null below.
				uint currentDiskIndex = _selectedUsbDriveNumber;
				List<UsbDrive> updatedDrives = USBLogic.FindUsbPhysicalDrives();

				ListofUsbDrives = new BindableCollection<UsbDrive>(updatedDrives);

				SelectedUsbDrive = null;
				foreach (var usbDrive in updatedDrives)
				{
					// When several drives match, the last match wins. Each assignment runs the
					// full setter, including CheckIfUsablyFormatted.
					if (usbDrive.DriveIndex == currentDiskIndex)
					{
						SelectedUsbDrive = usbDrive;
					}
				}

				if (SelectedUsbDrive == null && ListofUsbDrives.Count() > 0)
				{
					SelectedUsbDrive = ListofUsbDrives[0];
				}
				Log.Debug("RefreshUsbDrives: SelectedUsbDrive = {SelectedUsbDrive}", SelectedUsbDrive);

				NotifyOfPropertyChange(() => ListofUsbDrives);
				UpdateStatusStrings(string.Format("Found {0} USB Drives.", ListofUsbDrives.Count));

				// This runs again for the final selection. With no drive selected it adds a "No
				// USB Drive Selected" status line.
				GetDriveLetter();
			}
			catch (Exception e)
			{
				// Errors are shown both in the status log and in a message box. The finally block
				// still lowers the counter.
				var message = "RefreshUsbDrives threw an error";
				UpdateStatusStrings("ERROR: " + message + ": '" + e.Message + "'");
				MessageBox.Show(message + ": " + e.Message);
			}
			finally
			{
				TaskInProgress = false;
			}
		}

		/// <summary>
		/// Print Transfer Status
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="report"></param>
		private void ReportWinSCPProgress(object sender, WinScpStatusReport report)
		{
			var currentFileName = Path.GetFileName(report.FileName);
			ReportProgressPercent(null, (int)(report.FileProgress * 100));

			var message = $"Transferring {currentFileName}, {report.FileProgress:P} done of {PrettySize(report.FileSize)}, " +
						  $"(file {report.FilesTransferred} of {report.TotalFilesToTransfer})" +
						  $", at {PrettySize(report.TransferSpeed)}ps";

			if (StatusStrings[StatusStrings.Count - 1].Contains(" " + currentFileName + ", "))
			{
				StatusStrings[StatusStrings.Count - 1] = $"{DateTime.Now} {message}";
			}
			else
			{
				StatusStrings.Add($"{DateTime.Now} {message}");
			}

			Log.Debug(message);

			UpdateDisplayStatusString();
		}

		/// <summary>
		/// The thresholds are strictly greater than. For example, 1536 gives "1.50 KB", while
		/// exactly 1024 gives "1024 B".
		/// </summary>
		private static string PrettySize(long fileSize)
		{
			string output;
			if (fileSize > 1073741824)
			{   // Giga Bytes
				output = $"{fileSize / (1024.0 * 1024 * 1024):F2} GB";
			}
			else if (fileSize > 1048576)
			{   // Mega Bytes
				output = $"{fileSize / (1024.0 * 1024):F2} MB";
			}
			else if (fileSize > 1024)
			{   // Kilo Bytes
				output = $"{fileSize / 1024.00:F2} KB";
			}
			else
			{   // Bytes
				output = $"{fileSize} B";
			}

			return output;
		}



		/// <summary>
		/// Its signature matches EventHandler&lt;int&gt;, so it serves as the Progress&lt;int&gt;
		/// handler and is also called directly with a null sender.
		/// </summary>
		private void ReportProgressPercent(object sender, int percent)
		{
			ProgressBarPercentage = percent;
			NotifyOfPropertyChange(() => ProgressBarPercentage);
		}

		private void ReportPopulateProgress(object sender, string report)
		{
			UpdateStatusStrings(report, DateTime.Now);
		}

		private void UpdateStatusStrings(string newStatus)
		{
			UpdateStatusStrings(newStatus, DateTime.Now);
		}

		/// <summary>
		/// Each line is also logged at Information level. The whole display string is rebuilt from
		/// all lines every time, so each update costs more as the log grows.
		/// </summary>
		private void UpdateStatusStrings(string newStatus, DateTime dateTime)
		{
			StatusStrings.Add($"{dateTime} {newStatus}");

			Log.Information(newStatus);

			UpdateDisplayStatusString();

		}

		private void UpdateDisplayStatusString()
		{
			DisplayStatusString = string.Join("\r\n", StatusStrings);
		}

		/// <summary>
		/// Throws if Parent is not a ShellViewModel.
		/// </summary>
		public void LoadValidationPage()
		{
			((ShellViewModel)Parent).LoadValidationPage();
		}

		/// <summary>
		/// A save dialog is used as a folder picker. Only the directory of the chosen file name is
		/// kept, and the file name itself is discarded.
		/// </summary>
		public void BrowseForDownloadPath()
		{
			var SaveFileDialog = new Win32.SaveFileDialog()
			{
				Filter = "LannoRel RestoreTool|*.LANNOREL",
				FileName = "LannoRel OS RestoreTool.LANNOREL",
				InitialDirectory = DownloadPath,
				Title = "Select Download Directory",
				OverwritePrompt = true,
			};

			//These fn can throw exceptions
			if (SaveFileDialog.ShowDialog() == true)
			{
				var newDownloadPath = Path.GetDirectoryName(SaveFileDialog.FileName);

				DownloadPath = newDownloadPath;
			}
		}


		/// <summary>
		/// Both null checks matter because the DownloadPath setter runs during construction. Every
		/// change is saved to the settings at once.
		/// </summary>
		private void UpdateDownloadPath(string newDownloadPath)
		{
			if (ListOfFilesToDownload != null) { ListOfFilesToDownload.LocalDownloadPath = newDownloadPath; }
			if (UserSettings != null) { UserSettings.DownloadPath = newDownloadPath; UserSettings.Save(); }
		}

		public void ShowLogFiles()
		{
			// Passing a folder path to Process.Start opens it with the shell. It uses the shared
			// UserConfigSettings.Instance, not the injected UserSettings.
			Process.Start(UserConfigSettings.Instance.LogDir);
		}
	}

}
