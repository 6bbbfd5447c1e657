/*
 * Backs a page for one appointment and its customer. The constructor stores both and then builds
 * two Card objects from their fields: one with contact and frequency details, one with next of kin
 * and GP details. Each command is created on first read and cached. Delete, map, panic and
 * clock-in all ask for confirmation through NavigationService before acting. Clock-in saves a
 * POS_Txn record whose GPS comes from App.IPos, then the stored track, then zero, and it returns
 * to the root page once the save reports a positive result.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Cards;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALRILIO
{
    public class TodoItemPageViewModel : BaseViewModel
    {
       
        public TodoItemPageViewModel(Appointment ap,Customer cu)
        {
            // The string converts implicitly to an ImageSource.
            ClientImage = "client.jpeg";
            SelectedItem = ap;
            SelectedClient = cu;
            // SetCard reads SelectedClient and SelectedItem, so it must run after both are
            // assigned; a null customer makes it throw.
            SetCard();
        }
        private void SetCard()
        {
            // Both cards take their due date and duration from the appointment's start and end
            // text, with fallbacks to now and to zero when parsing fails.
            Card newCard = new Card
            {
                Status = CardStatus.Alert,
                Description = "Phone: " + SelectedClient.ClientPhone + " | KSC: " + SelectedClient.KSC,
                DueDate = getDate(),
                DurationInMinutes = getDur(),
                StatusMessage = "CLOCK-IN",
                StatusMessageFileSource = StyleKit.Icons.Alert,
                ActionMessage = "Frequency: " + SelectedClient.Frequency,
                ActionMessageFileSource = StyleKit.Icons.Resume,
                Title = new FormattedString
                {
                    Spans = {
                        new Span {Text = "Client ID: "+ SelectedClient.SYSID+" | ",FontSize=16,FontAttributes=FontAttributes.Bold},
                        new Span {Text = SelectedItem.RecurrenceInfo,FontSize=12}
                        
                    }
                }
            };

            Card newCard2 = new Card
            {
                Status = CardStatus.Completed,
                Description = "GP: " + SelectedClient.GP + " | Tel: " + SelectedClient.GPPhone,
                DueDate = getDate(),
                DurationInMinutes = getDur(),
                StatusMessage = "Additional Info",
                StatusMessageFileSource = StyleKit.Icons.Completed,
                ActionMessage = "Contact Card",
                ActionMessageFileSource = StyleKit.Icons.Report,
                Title = new FormattedString
                {
                    Spans = {
                        new Span {Text = "NOK: "+ SelectedClient.NextOfKin+" | ",FontAttributes=FontAttributes.Bold,FontSize=16 },
                        new Span {Text = "Tel: " + SelectedClient.NextOfKinPhone,FontAttributes=FontAttributes.Bold,FontSize=12}
                    }
                },
              
            };


            // Assigning through the properties raises change notifications, so bound card views
            // refresh.
            CurrCard = newCard;
            CurrCard2 = newCard2;
        }
        Xamarin.Forms.ImageSource clientimage;
        public Xamarin.Forms.ImageSource ClientImage
        {
            get
            {
                return clientimage;
            }
            set
            {
                clientimage = value;
                ProcPropertyChanged("ClientImage");
            }
        }
        bool isbusy = false;
        public bool IsBusy
        {
            get
            {
                return isbusy;
            }
            set
            {
                isbusy = value;
                ProcPropertyChanged("IsBusy");
            }
        }
        Appointment _selectedItem;

        public Appointment SelectedItem
        {
            get
            {
                return _selectedItem;
            }

            set
            {
                _selectedItem = value;
                ProcPropertyChanged("SelectedItem");
            }
        }
        Customer _selectedClient;

        public Customer SelectedClient
        {
            get
            {
                return _selectedClient;
            }

            set
            {
                _selectedClient = value;
                ProcPropertyChanged("SelectedClient");
            }
        }
        Card _currCard;
        public Card CurrCard
        {
            get
            {
                return _currCard;
            }
            set
            {

                _currCard = value;
                ProcPropertyChanged("CurrCard");
            }
        }
        Card _currCard2;
        public Card CurrCard2
        {
            get
            {
                return _currCard2;
            }
            set
            {

                _currCard2 = value;
                ProcPropertyChanged("CurrCard2");
            }
        }
        ICommand doDelete;
        public ICommand DoDelete
        {
            // The ?? keeps a single Command instance, so every binding reads the same object.
            get { return doDelete ?? (doDelete = new Command(async () => await ExecuteDoDelete())); }
        }
        async Task ExecuteDoDelete()
        {

            var result = await NavigationService.DisplayAlert(this, "Are you sure you want to delete this client call?");
            if (!result)
            {
                return;
            }
           

            // The appointment is removed before the page is popped, so the previous page sees it
            // already gone.
            await App.Database.DeleteAppointmentAsync(SelectedItem);
            await NavigationService.PopAsync();
            IsBusy = false;
        }
        ICommand doShowMap;
        public ICommand DoShowMap
        {
            get { return doShowMap ?? (doShowMap = new Command(async () => await ExecuteDoShowMap())); }
        }

        async Task ExecuteDoShowMap()
        {

            var result = await NavigationService.DisplayAlert(this, "Are you sure you want to Navigate to address?");
            if (!result)
            {
                return;
            }
            await Navigate();
        }
        public async Task Navigate()
        {
           

            Placemark mark = new Placemark();
            // Trim is called on each address part, so Address1, City and PostCode must all be
            // non-null.
            mark.Thoroughfare = SelectedClient.Address1.Trim();
            mark.Locality = SelectedClient.City.Trim();
            mark.PostalCode = SelectedClient.PostCode.Trim();

            // The map app is opened with public transit directions to the placemark.
            var options = new MapLaunchOptions { NavigationMode = NavigationMode.Transit };

            await Map.OpenAsync(mark, options);
        }
        ICommand doPanic;
        public ICommand DoPanic
        {
            get { return doPanic ?? (doPanic = new Command(async () => await ExecuteDoPanic())); }
        }

        async Task ExecuteDoPanic()
        {

            var result = await NavigationService.DisplayAlert(this, "Are you sure you want to raise a PANIC ALARM for " + SelectedClient.FullName);
            if (!result)
            {
                return;
            }
           // Offers three reasons; the chosen text is put after "Issue:" in the message.
           var action=await NavigationService.DisplayActionSheet(this,"Reason for Panic Alarm", "Client Injured", "Client Deceased", "Client Fell");
          // A returned value of "Cancel" ends the command without composing a message.
          if(action=="Cancel")
            {
                return;
            }
            // The text combines the user name, the client's name, the current time and the chosen
            // reason, and goes to a fixed recipient number.
            await SendSms(Constants.UserName +" initated a panic alarm at " + SelectedClient.FullName + "'s at " + Constants.getDate()+".\n Issue: "+action, "07700900123");
        }
        /// <summary>
        /// Sms.ComposeAsync opens the device's message composer and does not send the text itself,
        /// so the message below asks the user to send it. A failure is shown instead.
        /// </summary>
        public async Task SendSms(string messageText, string recipient)
        {
            try
            {
                var message = new SmsMessage(messageText, new[] { recipient });
                await Sms.ComposeAsync(message);

                await NavigationService.DisplayMsg(this, "Panic Alarm Message Ready at "+ Constants.getDate() + " - press Send to raise the alarm");
            }
            catch (FeatureNotSupportedException)
            {
                await NavigationService.DisplayMsg(this, "Panic Alarm Failed: SMS is not supported on this device");
            }
            catch (Exception ex)
            {
                await NavigationService.DisplayMsg(this, "Panic Alarm Failed: " + ex.Message);
            }
        }
        
        ICommand doSpeak;
        public ICommand DoSpeak
        {
            get { return doSpeak ?? (doSpeak = new Command(ExecuteDoSpeak)); }
        }

        /// <summary>
        /// Parses StartDate exactly as day/month/year with a 24-hour time, using the invariant
        /// culture. Any failure falls back to the current time, including a null StartDate (Trim
        /// throws) or text in another layout.
        /// </summary>
        DateTime getDate()
        {
            DateTime startdate;
            try
            {
                startdate = DateTime.ParseExact(SelectedItem.StartDate.Trim(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

            }
            catch (Exception)
            {
                return DateTime.Now;
            }

            return startdate;
        }
        /// <summary>
        /// Returns the appointment length in whole minutes from StartDate and EndDate, parsed in
        /// the same exact layout as getDate.
        /// </summary>
        int getDur()
        {

            DateTime startdate;
            DateTime enddate;
            TimeSpan diff = TimeSpan.Zero;
            try
            {
                var sdate =SelectedItem.StartDate.Trim();
                var edate =SelectedItem.EndDate.Trim();
                startdate = DateTime.ParseExact(sdate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                enddate = DateTime.ParseExact(edate, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                
                diff = enddate.Subtract(startdate);
            }
            catch (Exception)
            {
                // If either value is null or fails to parse, the duration is zero.
                return 0;
            }
            // The cast truncates toward zero: a start of 09:00:00 and an end of 10:30:45 on the
            // same day give 90.75 minutes, so 90. An end before the start gives a negative value.
            return (int)diff.TotalMinutes;
        }

        bool listening;
        /// <summary>
        /// The flag is set while the visit is read aloud, and cleared after it.
        /// </summary>
        void ExecuteDoSpeak()
        {
            // A call that arrives while the flag is set is ignored.
            if (listening)
            {
                return;
            }
          var  stp = DependencyService.Get<ITextToSpeech>();
            listening = true;
            // Subject and Description are read as one string with a space between them.
            stp.Speak(SelectedItem.Subject + " "+SelectedItem.Description);
            listening = false;
        }
        ICommand doClockin;
        public ICommand DoClockin
        {
            get { return doClockin ?? (doClockin = new Command(async () => await ExecuteDoClockin())); }
        }
        async Task ExecuteDoClockin()
        {

            var result = await NavigationService.DisplayAlert(this, "Are you sure you want to Clock-In?");
            if (!result)
            {
                return;
            }
            // The busy check comes after the prompt, so a second tap during a running save still
            // asks but then does nothing.
            if (IsBusy)
                return;
            IsBusy = true;

            // The stored position is fetched on every run, even when App.IPos is used.
            var pos_track = await App.Database.GetGPSAsync();
            var txn = new POS_Txn();

            txn.UID = Constants.getGUID();
            txn.SessionUID = Constants.SessionUID;
            txn.DeviceSN = Constants.DevID;
            // UserLogin must be numeric text, or int.Parse throws.
            txn.UserID = int.Parse(Constants.UserLogin);
            txn.TransactionTypeID = 1;
            txn.ClientNo = SelectedItem.CustomField1;
            txn.AccountNo = SelectedItem.CustomField1;
            // Amount carries the appointment length in minutes from getDur, so it is zero when the
            // dates don't parse.
            txn.Amount = getDur();
            txn.CurrencyID = 1;
            txn.CreatedOn = Constants.getDate();
            // UtClientNo holds the appointment's UniqueID as text, while ClientNo and AccountNo
            // both take CustomField1.
            txn.UtClientNo = SelectedItem.UniqueID.ToString();
            txn.UtAccountNo = "0";
            txn.UtBillID = 0;
            // The GPS source is chosen in order: the live position first, then the last stored
            // track, then 0,0 when neither exists.
            if (App.IPos != null)
            {
                txn.GPSx = App.IPos.Latitude;
                txn.GPSy = App.IPos.Longitude;
            }
            else if (pos_track != null)
            {
                txn.GPSx = pos_track.Lat;
                txn.GPSy = pos_track.Lon;
            }
            else
            {
                txn.GPSx = 0;
                txn.GPSy = 0;
            }
            txn.BranchCode = Constants.UserBranchCode;
            txn.LocationCode = Constants.UserBranchCode;

            // The reference is built as the login, a slash, then the value from getTransRef.
            txn.RefNo = Constants.UserLogin + "/" + Constants.getTransRef();

            var rs_txn = await App.Database.SavePosTxnAsync(txn);

            // Only a positive save result counts as success and returns to the root page.
            // Otherwise the page stays open with IsBusy cleared, so the user can try again.
            if (rs_txn > 0)
            {
                IsBusy = false;
                NavigationService.PopToRoot();
                
                return;
            }

            IsBusy = false;
        }
    }
}
