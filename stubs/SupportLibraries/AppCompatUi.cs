// Stand-in for the Android support libraries' UI (Android.Support.V7.App.AlertDialog/ActionBar,
// Android.Support.V7.Widget.Toolbar, Android.Support.V4.Widget.DrawerLayout, Android.Support.Design.Widget.NavigationView):
// the builder-made alert dialog (a StandIn.Screen dialog), a toolbar acting as the action bar whose Home/up button
// hands android.R.id.home to the activity's OnOptionsItemSelected, and a drawer that opens and closes.
using System;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V7.App
{
	public partial class AlertDialog : Android.App.Dialog
	{
		internal AlertDialog(Context context, int themeResId) : base(context, themeResId) { }

		public void SetView(View view) => View = view;

		public partial class Builder : Java.Lang.Object
		{
			readonly AlertDialog dialog;

			public Builder(Context context) : this(context, 0) { }
			public Builder(Context context, int themeResId) { dialog = new AlertDialog(context, themeResId); }

			public Builder SetTitle(string title) { dialog.Title = title; return this; }
			public Builder SetTitle(int titleId) => SetTitle(new Android.Content.Res.Resources().GetText(titleId));
			public Builder SetMessage(string message) { dialog.Message = message; return this; }
			public Builder SetMessage(int messageId) => SetMessage(new Android.Content.Res.Resources().GetText(messageId));
			public Builder SetIcon(int iconId) { dialog.IconId = iconId; return this; }
			public Builder SetView(View view) { dialog.View = view; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-1, text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-2, text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.SetButton(-3, text, handler); return this; }

			/// <summary>A new dialog with what was set so far (each call makes another one).</summary>
			public AlertDialog Create()
			{
				var d = new AlertDialog(dialog.Context, dialog.ThemeResId) { Title = dialog.Title, Message = dialog.Message, IconId = dialog.IconId, View = dialog.View };
				dialog.CopyButtonsTo(d);
				return d;
			}
		}
	}

	public partial class AppCompatActivity
	{
		public ActionBar SupportActionBar { get; private set; }

		public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) =>
			SupportActionBar = toolbar == null ? null : new ActionBar(this, toolbar);
	}

	/// <summary>The action bar an activity gets from SetSupportActionBar(toolbar).</summary>
	public partial class ActionBar : Java.Lang.Object
	{
		readonly Android.App.Activity activity;
		readonly Android.Support.V7.Widget.Toolbar toolbar;

		internal ActionBar(Android.App.Activity activity, Android.Support.V7.Widget.Toolbar toolbar)
		{
			this.activity = activity;
			this.toolbar = toolbar;
		}

		public int HomeAsUpIndicatorId { get; private set; }
		public bool DisplayHomeAsUpEnabled => toolbar.HomeButton != null;

		public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicatorId = resId;

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
			if (showHomeAsUp == DisplayHomeAsUpEnabled) return;
			if (showHomeAsUp)
			{
				var home = new ImageButton(toolbar.Context) { Id = Android.Resource.Id.Home };
				home.Click += (s, e) => activity.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home));
				toolbar.AddView(home);
				toolbar.HomeButton = home;
			}
			else
			{
				toolbar.RemoveView(toolbar.HomeButton);
				toolbar.HomeButton = null;
			}
		}
	}
}

namespace Android.Support.V7.Widget
{
	public partial class Toolbar : ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
		public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>The Home/up button (shown when the action bar displays home as up); tapping it is Home.</summary>
		public ImageButton HomeButton { get; internal set; }
	}
}

namespace Android.Support.V4.Widget
{
	public partial class DrawerLayout : ViewGroup
	{
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		int openGravity = -1;

		/// <summary>
		/// Only records the gravity, with no check for a drawer view; Android throws when no drawer
		/// has that gravity.
		/// </summary>
		public void OpenDrawer(int gravity) => openGravity = gravity;
		/// <summary>
		/// Gravity is compared as given, so Start and Left count as different drawers here, unlike
		/// Android, which resolves them by layout direction.
		/// </summary>
		public bool IsDrawerOpen(int gravity) => openGravity == gravity;
	}
}

namespace Android.Support.Design.Widget
{
	public partial class NavigationView : FrameLayout
	{
		public NavigationView(Context context) : base(context) { }
		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}
