/*
 * Edits or deletes an existing event. The constructor fills the form from the given Event, and the
 * photo and PDF the user picks are kept in fields. The update and remove handlers each fetch an
 * event-specific token with the user's auth before sending their request. On success they pop the
 * page; otherwise they show one alert chosen from the connection's error list. IsBusy is bound to
 * the Wheel indicator, so setting it around each request shows and hides the spinner.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using EventDrones1._4.Connections;
using EventDrones1._4.Model;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EventDrones1._4.Page
{
	public partial class SingleEventManage : ContentPage
	{
		/// <summary>
		/// The event being edited: its EventId selects which event token is requested, and its img
		/// field caches the loaded picture.
		/// </summary>
		private Event selectedEvent;
		/// <summary>
		/// Kept as a field rather than a local so UpdateEvent can read the ErrorsList of the
		/// request that Check sent.
		/// </summary>
		private UpdateEventConnection updateEventConnection;
		/// <summary>
		/// Kept as a field so RemoveEvent can read the ErrorsList of the request that RemoveCheck
		/// sent.
		/// </summary>
		private RemoveEventConnection  removeEventConnection;
		private IGalleryImageService picker;
		/// <summary>
		/// Stored so SelectPhoto can detach the previous handler before attaching a new one.
		/// </summary>
		private EventHandler<ImageSourceEventArgs> imageSelected;
		/// <summary>
		/// Stays null until a gallery pick raises ImageSelected; Check sends it as the event image,
		/// so null sends none.
		/// </summary>
		private ImageSource image;
		/// <summary>
		/// Non-null only after the user picks a file whose extension is .pdf.
		/// </summary>
		private FileData pdf;

		public SingleEventManage(Event selectedEvent)
		{
			this.selectedEvent = selectedEvent;
			InitializeComponent();
			// The navigation bar is hidden on every platform except iOS, where it is turned back
			// on.
			NavigationPage.SetHasNavigationBar(this, false);
			if (Device.OS == TargetPlatform.iOS)
				NavigationPage.SetHasNavigationBar(this, true);
			Wheel.BindingContext = this;
			// The binding is one-way to the page's own IsBusy, so assigning IsBusy anywhere in the
			// page toggles the spinner.
			Wheel.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy", BindingMode.OneWay);
			BeginTime.Format = "HH:mm";
			EndTime.Format = "HH:mm";
			// populate all the fields with the current info of the event
			IsBusy = true;
			PopulateField();
			IsBusy = false;

			PdfButton.Clicked += (sender, e) => PickFile();
			picker = DependencyService.Get<IGalleryImageService>();
			ProfileImage.GestureRecognizers.Add(new TapGestureRecognizer(sender => SelectPhoto()));
			// An empty imageUri skips loading entirely; the task is scheduled on the UI context so
			// getImg may assign ProfileImage.Source.
			if (!selectedEvent.imageUri.Equals(""))
				new Task(getImg).Start(TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Loads the image only when the event has none cached and stores it back, so the same
		/// Event object reuses it next time.
		/// </summary>
		public async void getImg()
		{
			if (selectedEvent.img == null)
			{
				selectedEvent.img = await ImageFromUri(selectedEvent.imageUri);
			}
			ProfileImage.Source = selectedEvent.img;
		}

		public async Task<ImageSource> ImageFromUri(string uri)
		{
			// Builds the source without awaiting anything; new Uri throws UriFormatException for a
			// string that is not an absolute URI.
			return ImageSource.FromUri(new Uri(uri));
		}

		public async void SelectPhoto()
		{
			// Reset first so a pick that never raises ImageSelected leaves nothing to upload.
			image = null;
			try
			{
				// Detaching before attaching keeps exactly one handler subscribed, however many
				// times the image is tapped.
				picker.ImageSelected -= imageSelected;
				picker.ImageSelected += imageSelected = (s, e) =>
				{
					ProfileImage.Source = e.ImageSource;
					image = e.ImageSource;
				};
				picker.SelectImage(1);
			}
			catch (Exception)
			{
			}
		}

		// method called when the user click the picker button
		public async void PickFile()
		{
			// A null result means nothing was chosen, so the button label goes back to its
			// default.
			pdf = await CrossFilePicker.Current.PickFile();
			if (pdf == null)
			{
				PdfButton.Text = "Rules pdf";
				return;
			}
			// The comparison ignores case, so "rules.PDF" is accepted while "rules.docx" is
			// rejected.
			if (!Path.GetExtension(pdf.FileName).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
			{
				// Clearing pdf here makes Check send no file after a rejected pick.
				pdf = null;
				PdfButton.Text = "Rules pdf";
				await DisplayAlert("Not a pdf", "File selected not a pdf.\nPlease select a pdf", "Ok");
				return;
			}
			PdfButton.Text = pdf.FileName;
		}

		// method called when the user clicks remove, the activity will load
		// trigger the connection to remove/unregister the event
		public async void RemoveEvent(object sender, EventArgs e)
		{
			IsBusy = true;
			bool test = await RemoveCheck();
			IsBusy = false;
			if (test)
				await Navigation.PopAsync();
			else
			{
				// A null connection or error list is reported as a connection error; otherwise
				// "auth" is checked before "event_auth" and the first match is shown.
				if (removeEventConnection == null || removeEventConnection.ErrorsList == null)
					await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
				else if (removeEventConnection.ErrorsList.ContainsKey("auth"))
					await DisplayAlert("Error", removeEventConnection.ErrorsList["auth"], "Yes");
				else if (removeEventConnection.ErrorsList.ContainsKey("event_auth"))
					await DisplayAlert("Error", removeEventConnection.ErrorsList["event_auth"], "Yes");
			}
		}

		public async void UpdateEvent(object sender, EventArgs e)
		{
			IsBusy = true;
			bool test;
			try
			{
				// Check parses the limit fields with Convert.ToInt32, so text such as "ten" throws
				// FormatException out of it to here.
				test = await Check();
			}
			catch (FormatException)
			{
				// IsBusy is cleared before the alert so the spinner is not left showing behind it.
				IsBusy = false;
				await DisplayAlert("Field error", "Invalid user or drone limit.\nPlease type a number.", "Yes");
				return;
			}
			IsBusy = false;
			if (test)
				await Navigation.PopAsync();
			else
			{
				// Keys are tested in a fixed order and only the first present one is shown;
				// "image" and "pdf" messages get a size hint appended.
				if (updateEventConnection == null || updateEventConnection.ErrorsList == null)
					await DisplayAlert("Error", "Connection error. Please try again.", "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("begin_end"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["begin_end"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("begin"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["begin"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("end"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["end"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("user_limit"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["user_limit"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("drone_limit"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["drone_limit"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("auth"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["auth"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("event_auth"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["event_auth"], "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("image"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["image"] + "\nImage too big, max 1MB", "Yes");
				else if (updateEventConnection.ErrorsList.ContainsKey("pdf"))
					await DisplayAlert("Field error", updateEventConnection.ErrorsList["pdf"] + "\nPdf too big", "Yes");
				// unknown error
				else
					await DisplayAlert("Error", "An unknown issue occurred.\nPlease check the fields and your connection and try again.", "Yes");
			}
		}

		private async Task<bool> RemoveCheck()
		{
			EventTokenConnection myConnection = new EventTokenConnection();
			// The event token must be obtained first; only then is a remove connection created and
			// called with both User.Auth and the returned EventAuth.
			bool test = await myConnection.RetrieveEventToken(User.Auth, selectedEvent.EventId);
			if (test)
			{
				removeEventConnection = new RemoveEventConnection();
				return await removeEventConnection.RemoveEvent(User.Auth, myConnection.EventAuth);
			}
			return false;
		}

		private async Task<bool> Check()
		{
			EventTokenConnection myConnection = new EventTokenConnection();
			bool test = await myConnection.RetrieveEventToken(User.Auth, selectedEvent.EventId);
			if (test)
			{
				updateEventConnection = new UpdateEventConnection();
				// Each instant joins the date picker's day with the time picker's hours, minutes
				// and seconds, e.g. a chosen day plus 18:45 gives that day at 18:45:00.
				DateTime begin = new DateTime(Begin.Date.Year, Begin.Date.Month, Begin.Date.Day, BeginTime.Time.Hours, BeginTime.Time.Minutes,
					BeginTime.Time.Seconds);
				DateTime end = new DateTime(End.Date.Year, End.Date.Month, End.Date.Day, EndTime.Time.Hours, EndTime.Time.Minutes,
					EndTime.Time.Seconds);
				string address = Address.Text;
				// Convert.ToInt32 returns 0 for a null string but throws FormatException for "" or
				// "abc", which UpdateEvent catches.
				int userLimit = Convert.ToInt32(UserLimit.Text);
				int droneLimit = Convert.ToInt32(DroneLimit.Text);
				// Picker indices are sent as they are; PopulateField set them from the stored
				// event values.
				int power = Power.SelectedIndex;
				int transmitter = Transmitter.SelectedIndex;
				int weldingPlatform = WeldingPlatform.SelectedIndex;
				int eventType = EventType.SelectedIndex;
				int subscription = Subscription.SelectedIndex;
				string club = ClubName.Text;
				string description = Description.Text;
				// The third argument is always null here; pdf and image are null unless the user
				// chose valid ones.
				return await
					updateEventConnection.UpdateEvent(User.Auth, myConnection.EventAuth, null, begin, end, address, userLimit, droneLimit,
						power, transmitter, weldingPlatform, eventType, subscription, club, description, pdf, image);
			}
			return false;
		}


		private void PopulateField()
		{
			Address.Text = selectedEvent.Address;
			Begin.Date = selectedEvent.Begin;
			End.Date = selectedEvent.End;
			// The time pickers receive only the time of day; Check recombines it with the date
			// pickers' day.
			BeginTime.Time = selectedEvent.Begin.TimeOfDay;
			BeginTime.Format = "HH:mm";
			EndTime.Time = selectedEvent.End.TimeOfDay;
			EndTime.Format = "HH:mm";
			UserLimit.Text = selectedEvent.UserLimit.ToString();
			DroneLimit.Text = selectedEvent.DroneLimit.ToString();
			Power.SelectedIndex = selectedEvent.Power;
			Transmitter.SelectedIndex = selectedEvent.Transmitter;
			WeldingPlatform.SelectedIndex = selectedEvent.WeldingPlatform;
			// The EventType picker index comes from the event's Official value.
			EventType.SelectedIndex = selectedEvent.Official;
			Subscription.SelectedIndex = selectedEvent.Subscription;
			ClubName.Text = selectedEvent.ClubName;
			Description.Text = selectedEvent.Description;
		}
	}
}
