// Stand-in for the Android framework (Android.App.Dialog/ProgressDialog, Android.Content dialog interfaces): dialogs
// recorded in StandIn.Screen.Dialogs when shown, with title, message, buttons and view. As on a device, their cancel
// and dismiss listeners and events are delivered later on the UI thread (posted), never inside Cancel()/Dismiss().
// The user's acts on a shown dialog: Tap(button) runs the button's handler then dismisses; Back() and TouchOutside()
// cancel it when it allows that.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;

namespace Android.Content
{
	public partial interface IDialogInterface
	{
		void Cancel();
		void Dismiss();
	}

	public partial interface IDialogInterfaceOnCancelListener
	{
		void OnCancel(IDialogInterface dialog);
	}

	public partial class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		/// <summary>The button: -1 positive, -2 negative, -3 neutral.</summary>
		public int Which { get; }
	}
}

namespace StandIn
{
	/// <summary>A dialog's buttons, numbered as the dialog reports them in DialogClickEventArgs.Which.</summary>
	public enum DialogButton { Positive = -1, Negative = -2, Neutral = -3 }
}

namespace Android.App
{
	public partial class Dialog : Java.Lang.Object, IDialogInterface
	{
		readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
		IDialogInterfaceOnCancelListener cancelListener;
		bool canceled;

		public Dialog(Context context) { Context = context; }
		public Dialog(Context context, int themeResId) : this(context) { ThemeResId = themeResId; }

		public Context Context { get; }
		public int ThemeResId { get; }
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;
		public string Title { get; protected set; }
		public string Message { get; protected set; }
		public int IconId { get; protected set; }
		/// <summary>The custom view (SetView), or null.</summary>
		public View View { get; protected set; }
		/// <summary>The button texts, positive first.</summary>
		public IList<string> ButtonTexts => buttons.Reverse().Select(b => b.Value.Text).ToList();

		public event EventHandler CancelEvent;
		public event EventHandler DismissEvent;

		internal void CopyButtonsTo(Dialog other) { foreach (var b in buttons) other.buttons[b.Key] = b.Value; }
		internal void SetButton(int which, string text, EventHandler<DialogClickEventArgs> handler) => buttons[which] = (text, handler);

		public void SetCancelable(bool flag) => Cancelable = flag;
		public void SetCanceledOnTouchOutside(bool cancel)
		{
			CanceledOnTouchOutside = cancel;
			if (cancel) Cancelable = true;
		}
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener listener) => cancelListener = listener;

		public void Show()
		{
			if (IsShowing) return;
			canceled = false;
			IsShowing = true;
			lock (StandIn.Screen.Dialogs) StandIn.Screen.Dialogs.Add(this);
		}

		public void Dismiss()
		{
			if (!IsShowing) return;
			IsShowing = false;
			StandIn.Device.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
		}

		public void Cancel()
		{
			if (!canceled)
			{
				canceled = true;
				StandIn.Device.Post(() => { cancelListener?.OnCancel(this); CancelEvent?.Invoke(this, EventArgs.Empty); });
			}
			Dismiss();
		}

		/// <summary>The user taps a button of the shown dialog: its handler runs, then the dialog closes.</summary>
		public void Tap(StandIn.DialogButton button) => StandIn.Device.RunOnUi(() =>
		{
			if (!IsShowing || !buttons.TryGetValue((int)button, out var b))
				throw new InvalidOperationException("No " + button + " button on a shown dialog");
			b.Handler?.Invoke(this, new DialogClickEventArgs((int)button));
			Dismiss();
		});

		/// <summary>The user taps the button showing <paramref name="text"/>.</summary>
		public void Tap(string text) =>
			Tap((StandIn.DialogButton)buttons.First(b => b.Value.Text == text).Key);

		/// <summary>The back key: cancels the dialog when it is cancelable. Returns whether it did.</summary>
		public bool Back() => StandIn.Device.RunOnUi(() =>
		{
			if (!IsShowing || !Cancelable) return false;
			Cancel();
			return true;
		});

		/// <summary>A touch outside the dialog: cancels it when it allows that. Returns whether it did.</summary>
		public bool TouchOutside() => StandIn.Device.RunOnUi(() =>
		{
			if (!IsShowing || !Cancelable || !CanceledOnTouchOutside) return false;
			Cancel();
			return true;
		});
	}

	public partial class ProgressDialog : Dialog
	{
		public ProgressDialog(Context context) : base(context) { }

		public bool Indeterminate { get; set; }

		public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
		{
			var d = new ProgressDialog(context) { Title = title, Message = message, Indeterminate = indeterminate };
			d.SetCancelable(cancelable);
			d.Show();
			return d;
		}

		public void SetMessage(string message) => Message = message;
	}
}
