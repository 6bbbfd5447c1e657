/*
 * Lists the appointments returned by GetAppointmentsCLOCKOUTByLogin and records a clock-out
 * transaction for one that the user picks and confirms. Picking a row sets SelectedItem, which
 * runs ExecuteDoSelection. After a yes, it builds a POS_Txn with a position, saves it through
 * App.Database and returns to the root page. IsBusy is shared by the loaders, the clock-out and
 * the photo flow, and ExecuteTakePic will not start while it is set. The photo flow checks camera
 * permission, then takes or picks an image into PhotoId for display and Photo as bytes; Cleanup
 * clears both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using CALRILIO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Essentials;

namespace CALRILIO
{
	public class ClockoutListPageViewModel : BaseViewModel
	{
		private ObservableCollection<Appointment> _appointmentList { get; set; } = new ObservableCollection<Appointment>();
		private GPSController gps;

		public ClockoutListPageViewModel()
		{
			// Not awaited: the constructor returns once the query has started, and the rows are
			// added when it completes.
			LoadAppointments();
			// The camera icon is the placeholder shown until a photo is taken or picked, and it is
			// restored on Remove or on any other answer.
			PhotoId = "ic_camera.png";
		}

		private bool isbusy;
		public bool IsBusy
		{
			get { return isbusy; }
			set { isbusy = value; ProcPropertyChanged("IsBusy"); }
		}

		public ObservableCollection<Appointment> AppointmentList
		{
			get
			{
				if (_appointmentList == null)
					LoadAppointments();

				return _appointmentList;
			}
			set
			{
				_appointmentList = value; ProcPropertyChanged("AppointmentList");
			}
		}

		Appointment _selectedItem;
		public Appointment SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				_selectedItem = value;
				ProcPropertyChanged("SelectedItem");
				if (_selectedItem != null)
				{
					// The setter does not clear the selection itself; ExecuteDoSelection clears it
					// after the dialog or the save, so SelectedItem is still set while the
					// transaction reads CustomField1 and UniqueID.
					SelectedItemExecuteCommand.Execute(_selectedItem);
				}
			}
		}

		public Command SelectedItemExecuteCommand
		{
			get
			{
				return new Command(async (p) =>
				{
					await ExecuteDoSelection();
				});
			}
		}

		private string notes;
		public string Notes
		{
			get { return notes; }
			set { notes = value; ProcPropertyChanged("Notes"); }
		}

		async Task ExecuteDoSelection()
		{
			// Nothing is saved and IsBusy is not set until this question is answered with true.
			if (!await NavigationService.DisplayAlert(this, "Proceed to Clock-Out?"))
			{
				// Cleared on No as well, so the same call can be picked again.
				SelectedItem = null;
				return;
			}

			IsBusy = true;

			// Read before the fields are built, but used below only when App.IPos has no live
			// position.
			var pos_track = await App.Database.GetGPSAsync();

			POS_Txn trans = new POS_Txn();
			trans.UID = Constants.getGUID();
			trans.SessionUID = Constants.SessionUID;
			trans.DeviceSN = Constants.DevID;
			// UserLogin is stored as text; int.Parse throws if it is not a whole number, before
			// anything is saved.
			trans.UserID = int.Parse(Constants.UserLogin);
			trans.TransactionTypeID = 2;
			// The client number and the account number both come from CustomField1, while
			// UtClientNo comes from UniqueID.
			trans.ClientNo = SelectedItem.CustomField1;
			trans.AccountNo = SelectedItem.CustomField1;
			trans.Amount = 0;
			trans.CurrencyID = 1;
			trans.CreatedOn = Constants.getDate();
			trans.UtClientNo = SelectedItem.UniqueID.ToString();
			trans.UtAccountNo = "0";
			trans.UtBillID = 0;

			// Position order is live App.IPos, then the last stored track, then 0/0. E.g. with
			// App.IPos null and a track at Lat 1.5, Lon 2.5, GPSx is 1.5 and GPSy is 2.5.
			if (App.IPos != null)
			{
				trans.GPSx = App.IPos.Latitude;
				trans.GPSy = App.IPos.Longitude;
			}
			else
			{
				if (pos_track != null)
				{
					trans.GPSx = pos_track.Lat;
					trans.GPSy = pos_track.Lon;
				}
				else
				{
					trans.GPSx = 0;
					trans.GPSy = 0;
				}
			}

			trans.BranchCode = Constants.UserBranchCode;
			trans.LocationCode = Constants.UserBranchCode;
			// The reference is the login and the value of getTransRef joined by a slash, e.g.
			// login "17" gives "17/" followed by that value.
			trans.RefNo = Constants.UserLogin + "/" + Constants.getTransRef();

			// Only a positive count from SavePosTxnAsync leaves the page; on zero the user stays
			// on the list and the row is deselected.
			int save = await App.Database.SavePosTxnAsync(trans);
			if (save > 0)
			{
				IsBusy = false;
				NavigationService.PopToRoot();
			}

			SelectedItem = null;

			IsBusy = false;
		}


		private ICommand doRefresh;
		public ICommand RefreshCommand
		{
			get
			{
				return doRefresh ?? (doRefresh = new Command(async () => await ExecuteDoRef()));
			}
		}

		async Task ExecuteDoRef()
		{
			await LoadAppointmentsRefresh();
		}

		async Task LoadAppointmentsRefresh()
		{
			IsBusy = true;

			{
				var appointments = await App.Database.GetAppointmentsCLOCKOUTByLogin();
				// Cleared after the query, so a load and a refresh that overlap list each row once.
				AppointmentList.Clear();
				foreach (var row in appointments)
				{
					AppointmentList.Add(row);
				}
			}

			IsBusy = false;
		}

		private ICommand doLoad;
		public ICommand LoadCommand
		{
			get
			{
				return doLoad ?? (doLoad = new Command(async () => await LoadAppointments()));
			}
		}

		/// <summary>
		/// Like the refresh, this clears the list once the query returns, so calling it again lists
		/// each row once.
		/// </summary>
		async Task LoadAppointments()
		{
			IsBusy = true;

			{
				var appointments = await App.Database.GetAppointmentsCLOCKOUTByLogin();
				AppointmentList.Clear();
				foreach (var row in appointments)
				{
					AppointmentList.Add(row);
				}
			}

			IsBusy = false;
		}

		private byte[] photo;
		public byte[] Photo
		{
			get { return photo; }
			set { photo = value; ProcPropertyChanged("Photo"); }
		}

		private ImageSource img;
		public ImageSource PhotoId
		{
			get { return img; }
			set { img = value; ProcPropertyChanged("PhotoId"); }
		}

		private ICommand gotoTakePic;
		public ICommand GoToTakePicCommand
		{
			get
			{
				return gotoTakePic ?? (gotoTakePic = new Command(async () => await ExecuteTakePic()));
			}
		}

		async Task ExecuteTakePic()
		{
			// Returns at once while a load, a clock-out or another photo request is under way,
			// since each of them sets IsBusy.
			if (IsBusy)
			{
				return;
			}

			// Permission is checked before IsBusy is set, so a denial leaves the flag as it was.
			var checkstatus = await CheckAndRequestCameraPermission();
			if (checkstatus != PermissionStatus.Granted)
			{
				await NavigationService.DisplayMsg(this, "Permission Denied: Click Ok and enable camera permissions to proceed");
				// After the message, the app's settings page is opened so the user can grant the
				// camera permission there.
				DependencyService.Get<IFileHelper>().OpenAppSettings();
				return;
			}

			IsBusy = true;

			string[] Dataset = new string[3] { "Camera", "Photo Album", "Remove" };
			string Result = await NavigationService.DisplayActionSheet(this, "Add Photo", Dataset);

			// The branches compare the action sheet's returned text against the option labels in
			// Dataset.
			if (Result == "Camera")
			{
				if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
				{
					IsBusy = false;
					await NavigationService.DisplayMsg(this, ":-( No Camera Available.");
					return;
				}

				var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
				{
					AllowCropping = true,
					RotateImage = false,
					PhotoSize = PhotoSize.Small,
					CustomPhotoSize = 90,
					CompressionQuality = 92,
				});

				if (mediaFile != null)
				{
					// The delegate reopens the media file each time the image is loaded,
					// separately from the stream that is copied into Photo below.
					PhotoId = ImageSource.FromStream(() =>
					{
						return mediaFile.GetStream();
					});

					using (var memoryStream = new MemoryStream())
					using (var stream = mediaFile.GetStream())
					{
						stream.CopyTo(memoryStream);
						Photo = memoryStream.ToArray();
					}
				}

				IsBusy = false;
			}
			else if (Result == "Photo Album")
			{
				// Picker errors are written to the console, and IsBusy is still reset below.
				try
				{
					var options = new PickMediaOptions();

					var mediaFile = await CrossMedia.Current.PickPhotoAsync(options);

					if (mediaFile != null)
					{

						PhotoId = ImageSource.FromStream(() =>
						{
							return mediaFile.GetStream();
						});

						using (var memoryStream = new MemoryStream())
						using (var stream = mediaFile.GetStream())
						{
							stream.CopyTo(memoryStream);
							Photo = memoryStream.ToArray();
						}
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}

				IsBusy = false;
			}
			else if (Result == "Remove" || Result == string.Empty)
			{
				// Only PhotoId goes back to the placeholder; Photo keeps any bytes it already
				// holds.
				IsBusy = false;
				PhotoId = "ic_camera.png";
			}
			else
			{
				// Any answer that is not one of the options is handled like Remove.
				IsBusy = false;
				PhotoId = "ic_camera.png";
			}
		}

		/// <summary>
		/// Uses raw Deflate, so the output has no gzip header; Decompress must be used to read it
		/// back.
		/// </summary>
		public static byte[] Compress(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				// Disposing the DeflateStream before ToArray writes its final block into output;
				// reading output inside this block would give truncated data.
				using (var deflate = new DeflateStream(output, CompressionLevel.Optimal))
				{
					deflate.Write(data, 0, data.Length);
				}

				return output.ToArray();
			}
		}

		/// <summary>
		/// Reverses Compress: it expects raw Deflate data and returns the original bytes, disposing
		/// the DeflateStream before output is read.
		/// </summary>
		public static byte[] Decompress(byte[] data)
		{
			using (var input = new MemoryStream(data))
			using (var output = new MemoryStream())
			{
				using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
				{
					deflate.CopyTo(output);
				}

				return output.ToArray();
			}
		}

		/// <summary>
		/// Resets the busy flag and drops both the shown image and the photo bytes, raising a
		/// change notification for each one that was set.
		/// </summary>
		public void Cleanup()
		{
			IsBusy = false;
			if (PhotoId != null)
			{
				PhotoId = null;
			}
			if (Photo != null)
			{
				Photo = null;
			}
		}

		/// <summary>
		/// start:Check, Permissions
		/// </summary>
		/// <returns></returns>
		public async Task<PermissionStatus> CheckAndRequestCameraPermission()
		{
			// Asks the user only when the current status is not Granted; the request runs on the
			// main thread, and whatever status it ends with is returned, e.g. Denied.
			var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

			if (status != PermissionStatus.Granted)
			{
				status = await MainThread.InvokeOnMainThreadAsync(() => Permissions.RequestAsync<Permissions.Camera>());
			}
			return status;
		}
	}
}
