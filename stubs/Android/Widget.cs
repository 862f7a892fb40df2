// Stand-in for the Android framework (Android.Widget): toasts (recorded in StandIn.Screen.Toasts), text views and edit
// fields (with the soft keyboard), buttons, check boxes, seek bars, images, layouts, and adapter views (ListView,
// Spinner) that build their rows from their adapter and rebuild them when it reports a data change.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;

namespace Android.Widget
{
	public enum ToastLength { Short = 0, Long = 1 }

	public partial class Toast : Java.Lang.Object
	{
		Toast(Context context, string text, ToastLength duration) { Context = context; Text = text; Duration = duration; }

		public Context Context { get; }
		public string Text { get; }
		public ToastLength Duration { get; }
		public GravityFlags Gravity { get; private set; } = GravityFlags.Bottom;

		public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context, text, duration);

		/// <summary>
		/// The offsets are ignored in this stub; Android also moves the toast by xOffset and
		/// yOffset from the gravity's edge.
		/// </summary>
		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) => Gravity = gravity;

		public void Show() { lock (StandIn.Screen.Toasts) StandIn.Screen.Toasts.Add(Text); }
	}

	public partial class TextView : View
	{
		string text = "";

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public TextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		/// <summary>The colour given by SetTextColor (default: none set).</summary>
		public Android.Graphics.Color? TextColor { get; private set; }

		public string Text
		{
			get => text;
			set
			{
				var before = text;
				text = value ?? "";
				TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
			}
		}

		public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

		public void SetTextColor(Android.Graphics.Color color) => TextColor = color;

		public virtual void OnEditorAction(ImeAction actionCode)
		{
			if (actionCode == ImeAction.Done)
				StandIn.Screen.KeyboardShown = false;
		}

		internal override string ShownText => Text;
	}

	public partial class EditText : TextView
	{
		public EditText(Context context) : base(context) { }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public EditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

		public virtual IInputConnection OnCreateInputConnection(EditorInfo outAttrs) => null;

		/// <summary>An edit field taking focus brings up the soft keyboard, which connects to it.</summary>
		internal override void OnFocused()
		{
			StandIn.Screen.KeyboardShown = true;
			OnCreateInputConnection(new EditorInfo());
		}
	}

	public partial class Button : TextView
	{
		public Button(Context context) : base(context) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
		public Button(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { Clickable = true; }
	}

	public partial class CompoundButton : Button
	{
		bool isChecked;

		public CompoundButton(Context context) : base(context) { }
		public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool Checked
		{
			get => isChecked;
			set
			{
				if (isChecked == value) return;
				isChecked = value;
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
			}
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		/// <summary>A tap toggles the check mark of a clickable, enabled button.</summary>
		public override bool PerformClick()
		{
			if (!Enabled || !Clickable) return false;
			Checked = !Checked;
			base.PerformClick();
			return true;
		}

		public partial class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
			public bool IsChecked { get; }
		}
	}

	public partial class CheckBox : CompoundButton
	{
		public CheckBox(Context context) : base(context) { }
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public partial class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>The bitmap shown (SetImageBitmap).</summary>
		public Android.Graphics.Bitmap ImageBitmap { get; private set; }
		/// <summary>The tint (SetColorFilter with a colour), or null.</summary>
		public Android.Graphics.Color? ColorFilterColor { get; private set; }

		public void SetImageBitmap(Android.Graphics.Bitmap bm) => ImageBitmap = bm;
		public void SetColorFilter(Android.Graphics.Color color) => ColorFilterColor = color;
		/// <summary>
		/// Any ColorFilter object clears the recorded tint in this stub, while Android applies that
		/// filter to the drawn image.
		/// </summary>
		public void SetColorFilter(Android.Graphics.ColorFilter cf) => ColorFilterColor = null;
	}

	public partial class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { Clickable = true; }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
	}

	public partial class ProgressBar : View
	{
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		/// <summary>
		/// Progress is stored as given in this stub, without the clamp to 0..Max that Android's
		/// ProgressBar applies; only SeekBar.Drag clamps.
		/// </summary>
		public virtual int Progress { get; set; }
		public int Max { get; set; } = 100;
	}

	public partial class SeekBar : ProgressBar
	{
		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

		/// <summary>The user drags the thumb to <paramref name="progress"/> and lets go.</summary>
		internal void Drag(int progress)
		{
			if (!Enabled) return;
			Progress = Math.Max(0, Math.Min(Max, progress));
			StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
		}

		public partial class StopTrackingTouchEventArgs : EventArgs
		{
			public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
			public SeekBar SeekBar { get; }
		}
	}

	public partial class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public partial class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public partial class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new partial class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height) { }
		}
	}

	public partial interface IAdapter
	{
		int Count { get; }
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public partial interface IListAdapter : IAdapter { }

	public partial interface ISpinnerAdapter : IAdapter { }

	public abstract partial class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;

		public abstract int Count { get; }
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged() => Changed?.Invoke();
	}

	public abstract partial class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
	}

	/// <summary>Rows from a string array resource; each row is the item layout (a framework layout: a text view)
	/// showing the string.</summary>
	public partial class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		readonly List<string> items;

		ArrayAdapter(Context context, int resource, IEnumerable<string> items)
		{
			this.context = context;
			this.resource = resource;
			this.items = items.ToList();
		}

		public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
			new ArrayAdapter(context, textViewResId, new Android.Content.Res.Resources().GetTextArray(textArrayResId));

		public int DropDownViewResource { get; private set; }
		public void SetDropDownViewResource(int resource) => DropDownViewResource = resource;

		public override int Count => items.Count;
		public override long GetItemId(int position) => position;
		public string GetItem(int position) => items[position];

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var row = convertView ?? (Android.Content.Res.Resources.NameOf("Layout", resource) == null
				? new TextView(context)
				: LayoutInflater.From(context).Inflate(resource, parent, false));
			// The first TextView anywhere in the row takes the string in this stub, and a row
			// without one is left unchanged; Android's ArrayAdapter throws when the layout is not
			// a TextView.
			var text = row.SelfAndDescendants().OfType<TextView>().FirstOrDefault();
			if (text != null)
				text.Text = items[position];
			return row;
		}
	}

	public partial class AdapterView : ViewGroup
	{
		public AdapterView(Context context) : base(context) { }
		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ItemSelectedEventArgs> ItemSelected;
		public int SelectedItemPosition { get; private set; } = -1;

		internal IAdapter RawAdapter;

		internal void Attach(IAdapter adapter)
		{
			if (RawAdapter is BaseAdapter old) old.Changed -= Refresh;
			RawAdapter = adapter;
			if (adapter is BaseAdapter b) b.Changed += Refresh;
			if (adapter != null && adapter.Count > 0 && SelectedItemPosition < 0) SelectedItemPosition = 0;
			Refresh();
		}

		/// <summary>Rebuilds the rows shown from the adapter (reusing the old row views).</summary>
		internal virtual void Refresh()
		{
			var old = children.ToList();
			RemoveAllViews();
			if (RawAdapter == null) return;
			var k = 0;
			foreach (var i in ShownPositions())
				AddView(RawAdapter.GetView(i, k < old.Count ? old[k++] : null, this));
		}

		internal virtual IEnumerable<int> ShownPositions() => Enumerable.Range(0, RawAdapter.Count);

		public void SetSelection(int position)
		{
			if (RawAdapter == null || position < 0 || position >= RawAdapter.Count || position == SelectedItemPosition)
				return;
			SelectedItemPosition = position;
			Refresh();
			ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, GetChildAt(0), position, RawAdapter.GetItemId(position)));
		}

		public partial class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public partial class ListView : AdapterView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter { get => (IListAdapter)RawAdapter; set => Attach(value); }
	}

	/// <summary>Shows the selected item's row.</summary>
	public partial class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ISpinnerAdapter Adapter { get => (ISpinnerAdapter)RawAdapter; set => Attach(value); }

		internal override IEnumerable<int> ShownPositions() =>
			SelectedItemPosition >= 0 && SelectedItemPosition < RawAdapter.Count ? new[] { SelectedItemPosition } : new int[0];
	}
}
