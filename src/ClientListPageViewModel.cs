using System;
using System.Threading.Tasks;
using DataLayer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Windows.Input;
using CALRILIO;
using System.Collections.ObjectModel;


namespace CALRILIO
{
	public class ClientListPageViewModel : BaseViewModel
	{
		/// <summary>
		/// Starts empty, and the loaders refill this same instance rather than replacing it, so
		/// rows show up through the collection's own change events.
		/// </summary>
		private ObservableCollection<Appointment> _appointmentList { get; set; } = new ObservableCollection<Appointment>();

		public ClientListPageViewModel()
		{
			IsBusy = false;
			// Execute does not wait for LoadAppointments, so the constructor returns at the first
			// await and the rows are added when the query completes.
			LoadCommand.Execute(null);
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
				ProcPropertyChanged(nameof(SelectedItem));
				if (_selectedItem != null)
				{
					SelectedItemExecuteCommand.Execute(_selectedItem);
					// Assigning null re-enters this setter, which raises the change again but
					// skips the command, so the list shows no selection and the same row can be
					// picked again.
					SelectedItem = null;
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

		async Task ExecuteDoSelection()
		{
			// CustomField1 carries the client number as text, e.g. " 42 " trims to "42" and parses
			// to 42; a value that is not a whole number makes int.Parse throw.
			int cid = int.Parse(_selectedItem.CustomField1.Trim());
			var client = App.Database.GetClientAsync(cid);
			// .Result blocks until the client is read, so the page is built from _selectedItem before
			// the SelectedItem setter clears it.
			await NavigationService.PushAsync(new TodoItemPageViewModel(_selectedItem, client.Result));
		}

		private ICommand doRefresh;
		public ICommand RefreshCommand
		{
			get
			{
				// Created on first read and cached, so every binding shares one Command.
				return doRefresh ?? (doRefresh = new Command(async () => await LoadAppointmentsRefresh()));
			}
		}

		async Task LoadAppointmentsRefresh()
		{
			IsBusy = true;

			{
				var appointments = await App.Database.GetAppointmentsCLOCKINByLogin();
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

		async Task LoadAppointments()
		{
			IsBusy = true;

			{
				var appointments = await App.Database.GetAppointmentsCLOCKINByLogin();
				AppointmentList.Clear();
				foreach (var row in appointments)
				{
					AppointmentList.Add(row);
				}
			}

			IsBusy = false;
		}
	}
}
