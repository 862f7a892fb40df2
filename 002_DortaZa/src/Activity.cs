/*
 * A base screen class that other activities derive from. On save it writes the simple-typed public
 * properties of SessionState and, when enabled, the open alert's settings into the bundle; on
 * OnCreate it reads both back. Between OnResume and OnPause it listens for local broadcasts whose
 * actions a subclass names, passing them to OnEventReceived. OnStop closes the alert and the
 * progress indicator, and OnResume shows the alert again while showingAlert is set. Subclasses
 * react through virtual hooks for alert buttons, alert cancel, progress cancel and received
 * events.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V4.Content;

namespace DortaZa
{
	public class Activity : AppCompatActivity
	{
		/// <summary>
		/// Public properties of type int, string, bool, float, double or long are saved under their
		/// property names; other types are ignored. A subclass must assign this before calling
		/// base.OnCreate, because restoring happens inside OnCreate and is skipped when the object
		/// is null.
		/// </summary>
		public object SessionState { get; set; }
		/// <summary>
		/// True from OnResume until OnStop, so it stays true while the screen is only paused.
		/// </summary>
		public bool IsUIActive { get;  private set; }
		public int AlertDialogThemeResourceId { get; set; }
		/// <summary>
		/// When false, OnSaveInstanceState writes no alert keys, so a recreated activity starts
		/// with no alert.
		/// </summary>
		public bool ResumeAlertOnActivityRecreate { get; set; }
		/// <summary>
		/// When true, base.OnSaveInstanceState is skipped, so the state the framework saves for
		/// views and fragments is not in the bundle.
		/// </summary>
		public bool DoNotCallCoreOnSaveInstanceState { get; set; }
		AlertParams alertParams;
		/// <summary>
		/// Set by ShowAlert and cleared only by ClearAlertState, which runs when a button is tapped
		/// or the alert is canceled; alertParams holds the arguments needed to rebuild the alert.
		/// </summary>
		bool showingAlert;
		Alert alert;
		ProgressIndicator progressIndicator;
		EventReceiver eventReceiver;
		public Android.Support.V4.Widget.DrawerLayout NavigationDrawer;
		public Android.Support.Design.Widget.NavigationView NavigationMenuView;
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			if (savedInstanceState != null)
			{
				if (SessionState != null)
				{
					var props = SessionState.GetType().GetProperties();
					foreach (var pi in props)
					{
						// A get-only property cannot be restored and is skipped.
						if (!pi.CanWrite)
							continue;
						// A key absent from the bundle yields the Bundle default (0, false or
						// null), which overwrites the property's current value.
						if (pi.PropertyType == typeof(int))
							pi.SetValue(SessionState, savedInstanceState.GetInt(pi.Name));
						else if (pi.PropertyType == typeof(string))
							pi.SetValue(SessionState, savedInstanceState.GetString(pi.Name));
						else if (pi.PropertyType == typeof(bool))
							pi.SetValue(SessionState, savedInstanceState.GetBoolean(pi.Name));
						else if (pi.PropertyType == typeof(float))
							pi.SetValue(SessionState, savedInstanceState.GetFloat(pi.Name));
						else if (pi.PropertyType == typeof(double))
							pi.SetValue(SessionState, savedInstanceState.GetDouble(pi.Name));
						else if (pi.PropertyType == typeof(long))
							pi.SetValue(SessionState, savedInstanceState.GetLong(pi.Name));
					}
				}
				// The assignment inside the condition sets showingAlert; a missing key reads as
				// false. The theme id is read back here so the rebuilt alert uses the same theme.
				if (showingAlert = savedInstanceState.GetBoolean(nameof(showingAlert)))
				{
					alertParams = new AlertParams();
					AlertDialogThemeResourceId = savedInstanceState.GetInt(nameof(AlertDialogThemeResourceId));
					alertParams.AlertActionId = savedInstanceState.GetInt(Constants.ALERT_ACTION_ID_KEY);
					alertParams.AlertCancelOnTouchOutside = savedInstanceState.GetBoolean(Constants.ALERT_CANCEL_ON_TOUCH_OUTSIDE_KEY);
					alertParams.AlertIconResourceId = savedInstanceState.GetInt(Constants.ALERT_ICON_RESOURCE_ID_KEY);
					alertParams.AlertIsCancelable = savedInstanceState.GetBoolean(Constants.ALERT_IS_CANCELABLE_KEY);
					alertParams.AlertMessage = savedInstanceState.GetString(Constants.ALERT_MESSAGE_KEY);
					alertParams.AlertNegativeBtnText = savedInstanceState.GetString(Constants.ALERT_NEGATIVE_BTN_TEXT_KEY);
					alertParams.AlertNeutralBtnText = savedInstanceState.GetString(Constants.ALERT_NEUTRAL_BTN_TEXT_KEY);
					alertParams.AlertPositiveBtnText = savedInstanceState.GetString(Constants.ALERT_POSITIVE_BTN_TEXT_KEY);
					alertParams.AlertTitle = savedInstanceState.GetString(Constants.ALERT_TITLE_KEY);
				}
			}
		}
		protected override void OnSaveInstanceState(Bundle outState)
		{
			if (!DoNotCallCoreOnSaveInstanceState)
				base.OnSaveInstanceState(outState);
			if(SessionState!=null)
			{
				var props = SessionState.GetType().GetProperties();
				foreach (var pi in props)
				{
					// Unlike the restore loop, this has no CanWrite check, so get-only properties
					// are written too; OnCreate skips them when reading.
					if (pi.PropertyType == typeof(int))
						outState.PutInt(pi.Name, (int)pi.GetValue(SessionState));
					else if (pi.PropertyType == typeof(string))
						outState.PutString(pi.Name, (string)pi.GetValue(SessionState));
					else if (pi.PropertyType == typeof(bool))
						outState.PutBoolean(pi.Name, (bool)pi.GetValue(SessionState));
					else if (pi.PropertyType == typeof(float))
						outState.PutFloat(pi.Name, (float)pi.GetValue(SessionState));
					else if (pi.PropertyType == typeof(double))
						outState.PutDouble(pi.Name, (double)pi.GetValue(SessionState));
					else if (pi.PropertyType == typeof(long))
						outState.PutLong(pi.Name, (long)pi.GetValue(SessionState));
				}
			}
			// Session state above is saved regardless; the alert is saved only when it is still
			// open and resuming is enabled.
			if (!showingAlert || alertParams == null || !ResumeAlertOnActivityRecreate)
				return;
			outState.PutBoolean(nameof(showingAlert), showingAlert);
			outState.PutInt(nameof(AlertDialogThemeResourceId), AlertDialogThemeResourceId);
			outState.PutInt(Constants.ALERT_ACTION_ID_KEY, alertParams.AlertActionId);
			outState.PutBoolean(Constants.ALERT_CANCEL_ON_TOUCH_OUTSIDE_KEY, alertParams.AlertCancelOnTouchOutside);
			outState.PutInt(Constants.ALERT_ICON_RESOURCE_ID_KEY, alertParams.AlertIconResourceId);
			outState.PutBoolean(Constants.ALERT_IS_CANCELABLE_KEY, alertParams.AlertIsCancelable);
			outState.PutString(Constants.ALERT_MESSAGE_KEY, alertParams.AlertMessage);
			outState.PutString(Constants.ALERT_NEGATIVE_BTN_TEXT_KEY, alertParams.AlertNegativeBtnText);
			outState.PutString(Constants.ALERT_NEUTRAL_BTN_TEXT_KEY, alertParams.AlertNeutralBtnText);
			outState.PutString(Constants.ALERT_POSITIVE_BTN_TEXT_KEY, alertParams.AlertPositiveBtnText);
			outState.PutString(Constants.ALERT_TITLE_KEY, alertParams.AlertTitle);
		}
		protected override void OnResume()
		{
			base.OnResume();
			IsUIActive = true;
			// Events whose action the screen names reach OnEventReceived until the next pause.
			var eventActions = GetEventActions();
			if (eventActions != null && eventActions.Length > 0)
			{
				var filter = new IntentFilter();
				foreach (var action in eventActions)
					filter.AddAction(action);
				// Kept in a field so OnPause can unregister the same receiver instance.
				eventReceiver = new EventReceiver(this, OnEventReceived);
				LocalBroadcastManager.GetInstance(this).RegisterReceiver(eventReceiver, filter);
			}
			// This fires both after recreation and on a normal resume after OnStop dismissed the
			// dialog. Because showingAlert stays true until a button or a cancel clears it, the
			// dialog comes back; a dialog still shown (a pause without a stop) is kept.
			if (alertParams != null && showingAlert && alert == null)
			{
				// alertParams has no custom view, so a rebuilt alert lacks msgView and does not
				// lock the orientation.
				ShowAlert(alertParams.AlertMessage,
						  alertParams.AlertPositiveBtnText,
						  alertParams.AlertIsCancelable,
						  alertParams.AlertCancelOnTouchOutside,
						  alertParams.AlertActionId,
						  alertParams.AlertTitle,
						  alertParams.AlertNegativeBtnText,
						  alertParams.AlertNeutralBtnText,
						  iconResourceId: alertParams.AlertIconResourceId);
			}
		}
		protected override void OnPause()
		{
			base.OnPause();
			if (eventReceiver != null)
			{
				// Cleared so OnStop, which also unregisters, does not do it a second time.
				LocalBroadcastManager.GetInstance(this).UnregisterReceiver(eventReceiver);
				eventReceiver = null;
			}
		}
		protected override void OnStop()
		{
			base.OnStop();
			IsUIActive = false;
			// Dismissed without calling ClearAlertState, so showingAlert stays true and OnResume
			// rebuilds the alert.
			if (alert != null)
			{
				alert.Dismiss();
				alert = null;
			}
			// Unlike the alert, the progress indicator is not rebuilt on resume; a subclass must
			// show it again.
			if (progressIndicator != null)
			{
				progressIndicator.Cancel();
				progressIndicator = null;
			}
			if (eventReceiver != null)
			{
				LocalBroadcastManager.GetInstance(this).UnregisterReceiver(eventReceiver);
				eventReceiver = null;
			}
		}
		/// <summary>
		/// Override this method to provide the UI configured View for the activity
		/// </summary>
		/// <returns>The view for the activity</returns>
		public virtual View GetActivityView() => null;
		/// <summary>
		/// Override this method to return an intent to perform the action of viewing a document
		/// </summary>
		public virtual Intent GetDocViewerIntent() => null;
		public virtual Intent GetTextMessageIntent() => null;
		public virtual Intent GetGalleryPhotoMessageIntent() => null;
		public virtual Intent GetFileMessageIntent() => null;
		/// <summary>
		/// Override this method to name the event actions (Application.SendEvent) that reach
		/// OnEventReceived while the screen is resumed; none by default.
		/// </summary>
		protected virtual string[] GetEventActions() => null;
		protected virtual void OnEventReceived(Intent eventIntent)
		{
		}
		/// <summary>
		/// Shows one alert at a time, records its settings in alertParams for rebuilding, and
		/// routes button taps to OnAlertButtonTapped and cancels to OnAlertDismissed. A button
		/// whose text is null or empty is not added, so passing "" as positiveBtnText gives an
		/// alert with no positive button.
		/// </summary>
		public void ShowAlert(string message,
							  string positiveBtnText = "Ok",
							  bool isCancelable = false,
							  bool cancelOnTouchOutside = false,
							  int actionId = 0,
							  string title = "",
							  string negativeBtnText = "",
							  string neutralBtnText = "",
							  View msgView = null,
							  int iconResourceId = -1)
		{
			// An alert still shown is closed first, so only the tracked one is on screen.
			if (alert != null)
				alert.Dismiss();
			// A theme id of 0 selects the constructor without a theme.
			alert = AlertDialogThemeResourceId == 0 ?
						new Alert(this, (actionid) =>
						{
							// On cancel the alert ends, so it is not shown again, and the orientation
							// lock is released, because a custom view locks it below.
							ClearAlertState(); alert = null;
							OnAlertDismissed(actionid);
							ReleaseScreenOrientationLock();
						}, actionId) :
						new Alert(this, AlertDialogThemeResourceId, (actionid) =>
						{
							ClearAlertState(); alert = null;
							OnAlertDismissed(actionid);
							ReleaseScreenOrientationLock();
						}, actionId);
			showingAlert = true;
			alertParams = new AlertParams();
			alertParams.AlertActionId = actionId;
			alert.IsCancelable = alertParams.AlertIsCancelable = isCancelable;
			alertParams.AlertMessage = alert.Message = message;
			// An empty title is not stored, so alertParams.AlertTitle stays null; on rebuild,
			// IsNullOrEmpty skips it again.
			if (!string.IsNullOrEmpty(title))
			{
				alertParams.AlertTitle = alert.Title = title;
			}
			// -1 means no icon, so neither the alert nor alertParams is given one.
			if (iconResourceId != -1)
			{
				alertParams.AlertIconResourceId = alert.IconResource = iconResourceId;
			}
			alert.CancelOnTouchOutside = alertParams.AlertCancelOnTouchOutside = cancelOnTouchOutside;
			if (!string.IsNullOrEmpty(positiveBtnText))
			{
				alertParams.AlertPositiveBtnText = positiveBtnText;
				// The action id is read into a local first, because ClearAlertState sets
				// alertParams to null before the hook is called.
				alert.SetPositiveButton(positiveBtnText, (v, s) => 
					{ var id = alertParams.AlertActionId; ClearAlertState(); alert = null; OnAlertButtonTapped(AlertButton.Positive, id); ReleaseScreenOrientationLock(); });
			}
			if (!string.IsNullOrEmpty(negativeBtnText))
			{
				alertParams.AlertNegativeBtnText = negativeBtnText;
				alert.SetNegativeButton(negativeBtnText, (v, s) =>
					{ var id = alertParams.AlertActionId; ClearAlertState(); alert = null; OnAlertButtonTapped(AlertButton.Negative, id); ReleaseScreenOrientationLock(); });
			}
			if (!string.IsNullOrEmpty(neutralBtnText))
			{
				alertParams.AlertNeutralBtnText = neutralBtnText;
				alert.SetNeutralButton(neutralBtnText, (v, s) =>
					{ var id = alertParams.AlertActionId; ClearAlertState(); alert = null; OnAlertButtonTapped(AlertButton.Neutral, id); ReleaseScreenOrientationLock(); });
			}
			// The orientation is locked while a custom view is shown; each button and cancel
			// callback releases the lock.
			if (msgView != null)
			{
				LockScreenOrientation();
				alert.SetView(msgView);
			}
			// OnAlertPrepared receives the dialog and action id from Display, so subclasses can
			// adjust the dialog.
			alert.Display(OnAlertPrepared, alertParams.AlertActionId);
		}
		protected virtual void OnAlertPrepared(Android.Support.V7.App.AlertDialog alert, int actionId)
		{

		}
		protected virtual void OnAlertButtonTapped(AlertButton btn, int actionId)
		{

		}
		protected virtual void OnAlertDismissed(int actionId)
		{

		}
		/// <summary>
		/// After this runs, OnResume no longer rebuilds the alert and OnSaveInstanceState saves no
		/// alert keys.
		/// </summary>
		void ClearAlertState()
		{
			showingAlert = false;
			alertParams = null;
		}
		public void ShowProgressIndicator(int actionId, string message, bool isCancelable = false, bool cancelOnTouchOutside = false, bool enableDimScreenWakeLock = false)
		{
				// This cancels and replaces any previous indicator. The callback clears the field
				// only after the subclass has been notified.
				FinishProgressIndicator();
				// Cancellation by the user calls OnProgressIndicatorCanceled with the action id
				// given here.
				progressIndicator = new ProgressIndicator(this, actionId, isCancelable, cancelOnTouchOutside, enableDimScreenWakeLock, (id) => { OnProgressIndicatorCanceled(id); progressIndicator = null; });
				progressIndicator.Show(message);
		}
		public void ResetProgressIndicatorMessage(string message)
		{
			// Does nothing when no indicator is shown.
			if (progressIndicator != null)
				progressIndicator.ResetMessage(message);
		}
		public void FinishProgressIndicator()
		{
			if (progressIndicator != null)
			{
				progressIndicator.Cancel();
				progressIndicator = null;
			}
		}

		protected virtual void OnProgressIndicatorCanceled(int actionId)
		{

		}
		public void LockScreenOrientation()
		{
			// Pins the current orientation. For example, in a portrait configuration with display
			// rotation 180, this requests ReversePortrait; in a landscape configuration with
			// rotation 90, it requests Landscape.
			bool isPortrait = Resources.Configuration.Orientation == Android.Content.Res.Orientation.Portrait;
			if (isPortrait)
			{
				switch (WindowManager.DefaultDisplay.Rotation)
				{
					case Android.Views.SurfaceOrientation.Rotation0:
					case Android.Views.SurfaceOrientation.Rotation270:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
						break;
					case Android.Views.SurfaceOrientation.Rotation90:
					case Android.Views.SurfaceOrientation.Rotation180:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.ReversePortrait;
						break;
					default:
						break;
				}
			}
			else if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Landscape)
			{
				switch (WindowManager.DefaultDisplay.Rotation)
				{
					case Android.Views.SurfaceOrientation.Rotation0:
					case Android.Views.SurfaceOrientation.Rotation90:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
						break;
					case Android.Views.SurfaceOrientation.Rotation180:
					case Android.Views.SurfaceOrientation.Rotation270:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.ReverseLandscape;
						break;
					default:
						break;
				}
			}
			else if (Resources.Configuration.Orientation == Android.Content.Res.Orientation.Square)
			{
				// A square configuration maps each rotation to its own fixed orientation: 0
				// Portrait, 90 Landscape, 180 ReversePortrait, 270 ReverseLandscape.
				switch (WindowManager.DefaultDisplay.Rotation)
				{
					case Android.Views.SurfaceOrientation.Rotation0:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
						break;
					case Android.Views.SurfaceOrientation.Rotation90:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
						break;
					case Android.Views.SurfaceOrientation.Rotation180:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.ReversePortrait;
						break;
					case Android.Views.SurfaceOrientation.Rotation270:
						RequestedOrientation = Android.Content.PM.ScreenOrientation.ReverseLandscape;
						break;
					default:
						break;
				}
			}
		}
		public void ReleaseScreenOrientationLock()
		{
			// Unspecified also clears any fixed orientation set elsewhere on this activity.
			RequestedOrientation = Android.Content.PM.ScreenOrientation.Unspecified;
		}
		public void ShowToast(string message, ToastLength duration = ToastLength.Short, GravityFlags gravity = GravityFlags.Bottom)
		{
			var toast = Toast.MakeText(this, message, duration);
			// Zero x and y offsets place the toast at the gravity edge.
			toast.SetGravity(gravity, 0, 0);
			toast.Show();
		}

		public void InitializeToolBar(int toolbarResId, bool displayHomeAsUp = true, int upIndicatorResId = 0)
		{
			// The content view holding the toolbar must be set first, since the toolbar is looked
			// up in the current layout.
			var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(toolbarResId);
			SetSupportActionBar(toolbar);
			if (upIndicatorResId != 0)
			{
				SupportActionBar.SetHomeAsUpIndicator(upIndicatorResId);
			}
			SupportActionBar.SetDisplayHomeAsUpEnabled(displayHomeAsUp);
		}
		public void InitializeNavigationDrawer(int navDrawerResId, int navMenuViewResId)
		{
			NavigationDrawer = FindViewById<Android.Support.V4.Widget.DrawerLayout>(navDrawerResId);
			NavigationMenuView = FindViewById<Android.Support.Design.Widget.NavigationView>(navMenuViewResId);
		}
		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int id = item.ItemId;
			// The Home (up) button opens the drawer from the start edge when
			// InitializeNavigationDrawer has set it; otherwise it closes the screen.
			if (id == Android.Resource.Id.Home)
			{
				if (NavigationDrawer != null)
				{
					NavigationDrawer.OpenDrawer((int)GravityFlags.Start);
				}
				else
				{
					Finish();
				}
			}
			// The base handler is called for every item, including Home after it is handled here.
			return base.OnOptionsItemSelected(item);
		}
	}
}
