// Stand-in for the Android framework (Android.Views, Android.Views.InputMethods): views and view groups with
// the properties and events the app uses, FindViewById, View.Post on the device's UI thread, the window and its
// display (rotation and size from the device), the layout inflater over the app's layout XML, keys and IME bits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Util;

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

	[Flags]
	public enum GravityFlags { NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17, Start = 8388611, End = 8388613 }

	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

	public enum Keycode { Unknown = 0, Back = 4 }

	public enum KeyEventActions { Down = 0, Up = 1 }

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 255, PointerIndexMask = 65280 }

	public partial class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public partial interface IViewParent { }

	public partial interface IMenuItem
	{
		int ItemId { get; }
	}

	/// <summary>A menu item as the device hands it to OnOptionsItemSelected (e.g. the toolbar's Home button).</summary>
	public partial class MenuItem : Java.Lang.Object, IMenuItem
	{
		public MenuItem(int itemId) { ItemId = itemId; }
		public int ItemId { get; }
	}

	public partial class View : Java.Lang.Object
	{
		const long AnimationFrameMs = 16;

		public View(Context context) { Context = context; }
		public View(Context context, IAttributeSet attrs) : this(context) { }
		public View(Context context, IAttributeSet attrs, int defStyle) : this(context) { }

		public Context Context { get; }
		/// <summary>The view's id; -1 (no id) unless set.</summary>
		public int Id { get; set; } = -1;
		public IViewParent Parent { get; internal set; }
		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Clickable { get; set; }
		public bool IsFocused { get; internal set; }
		/// <summary>The stand-in's windows carry no binder tokens.</summary>
		public Android.OS.IBinder WindowToken => null;

		public ViewStates Visibility { get; set; }

		/// <summary>Whether the user can see the view: it and all its parents are visible.</summary>
		internal bool Shown => Visibility == ViewStates.Visible && (Parent is not View p || p.Shown);

		public event EventHandler Click;

		/// <summary>A user tap: runs the click handlers of an enabled view.</summary>
		public virtual bool PerformClick()
		{
			if (!Enabled || Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		public virtual bool RequestFocus()
		{
			if (Visibility != ViewStates.Visible)
				return false;
			var root = this;
			while (root.Parent is View p) root = p;
			foreach (var v in root.SelfAndDescendants()) v.IsFocused = false;
			IsFocused = true;
			OnFocused();
			return true;
		}

		internal virtual void OnFocused() { }

		/// <summary>Asks for a redraw; the stand-in draws nothing, so there is nothing to do.</summary>
		public void Invalidate() { }

		public void BringToFront()
		{
			if (Parent is ViewGroup g) { g.children.Remove(this); g.children.Add(this); }
		}

		public bool PostDelayed(Java.Lang.IRunnable action, long delayMillis) { StandIn.Device.PostDelayed(action.Run, delayMillis); return true; }
		/// <summary>Runs on the next animation frame (one frame's time from now).</summary>
		public void PostOnAnimation(Java.Lang.IRunnable action) => StandIn.Device.PostDelayed(action.Run, AnimationFrameMs);

		public View FindViewById(int id) => id == -1 ? null : SelfAndDescendants().FirstOrDefault(v => v.Id == id);
		public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

		internal IEnumerable<View> SelfAndDescendants()
		{
			yield return this;
			if (this is ViewGroup g)
				foreach (var c in g.children.ToList())
					foreach (var d in c.SelfAndDescendants())
						yield return d;
		}

		/// <summary>The text this view shows on screen (StandIn.Screen.Describe); null for views showing none.</summary>
		internal virtual string ShownText => null;
	}

	public partial class ViewGroup : View, IViewParent
	{
		internal readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public ViewGroup(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }

		public int ChildCount => children.Count;
		public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

		public virtual void AddView(View child)
		{
			if (child.Parent != null)
				throw new InvalidOperationException("The specified child already has a parent.");
			children.Add(child);
			child.Parent = this;
		}

		public virtual void RemoveView(View child)
		{
			if (children.Remove(child))
				child.Parent = null;
		}

		public virtual void RemoveAllViews()
		{
			foreach (var c in children) c.Parent = null;
			children.Clear();
		}

		public partial class LayoutParams : Java.Lang.Object
		{
			public LayoutParams(int width, int height) { Width = width; Height = height; }
			public int Width { get; set; }
			public int Height { get; set; }
		}
	}

	public partial class Display : Java.Lang.Object
	{
		internal const int ShortSide = 1080, LongSide = 1920;

		static bool Landscape => StandIn.Device.Orientation == Android.Content.Res.Orientation.Landscape;

		public SurfaceOrientation Rotation => StandIn.Device.Rotation;
		public int Width => Landscape ? LongSide : ShortSide;
		public int Height => Landscape ? ShortSide : LongSide;
	}

	public partial interface IWindowManager
	{
		Display DefaultDisplay { get; }
	}

	public partial class Window : Java.Lang.Object
	{
		sealed class Manager : Java.Lang.Object, IWindowManager
		{
			public Display DefaultDisplay { get; } = new Display();
		}

		public Window(Context context) { }
		public IWindowManager WindowManager { get; } = new Manager();
	}

	/// <summary>
	/// Builds views from the app's layout XML (&lt;ResDir&gt;/layout/&lt;name&gt;.xml, the name found through the app's
	/// Resource.Layout ids). Element name = view class (short names in Android.Widget, Android.Views, Android.Webkit;
	/// others by full name); android:id="@+id/x" = Resource.Id.x; android:text, android:visibility,
	/// android:enabled, android:checked are read.
	/// </summary>
	public partial class LayoutInflater : Java.Lang.Object
	{
		static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
		readonly Context context;

		LayoutInflater(Context context) { this.context = context; }

		public static LayoutInflater From(Context context) => new LayoutInflater(context);

		public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var name = Android.Content.Res.Resources.NameOf("Layout", resource);
			var file = name == null || StandIn.Device.ResDir == null ? null : Path.Combine(StandIn.Device.ResDir, "layout", name + ".xml");
			if (file == null || !File.Exists(file))
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
			var view = Build(XDocument.Load(file).Root);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		View Build(XElement e)
		{
			if (e.Name.LocalName == "merge" || e.Name.LocalName == "include")
				throw new InflateException("Binary XML file: <" + e.Name.LocalName + "> is not supported here");
			var type = ViewType(e.Name.LocalName) ?? throw new InflateException("Binary XML file: Error inflating class " + e.Name.LocalName);
			var view = (View)(type.GetConstructor(new[] { typeof(Context) }) != null
				? Activator.CreateInstance(type, context)
				: Activator.CreateInstance(type, context, null));
			var res = new Android.Content.Res.Resources();
			string Attr(string n) => (string)e.Attribute(AndroidNs + n);
			var id = Attr("id");
			if (id != null && id.Contains("/"))
				view.Id = Android.Content.Res.Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
			var text = Attr("text");
			if (text != null && view is Android.Widget.TextView tv)
				tv.Text = res.ResolveText(text);
			switch (Attr("visibility"))
			{
				case "gone": view.Visibility = ViewStates.Gone; break;
				case "invisible": view.Visibility = ViewStates.Invisible; break;
			}
			if (Attr("enabled") == "false")
				view.Enabled = false;
			if (Attr("checked") == "true" && view is Android.Widget.CompoundButton cb)
				cb.Checked = true;
			if (Attr("clickable") == "true")
				view.Clickable = true;
			foreach (var c in e.Elements())
			{
				if (view is not ViewGroup g)
					throw new InflateException("Binary XML file: <" + e.Name.LocalName + "> cannot hold child views");
				g.AddView(Build(c));
			}
			return view;
		}

		static Type ViewType(string name)
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			Type Find(string full, bool ignoreCase) => assemblies.Select(a => a.GetType(full, false, ignoreCase)).FirstOrDefault(t => t != null && typeof(View).IsAssignableFrom(t));
			if (!name.Contains('.'))
				return new[] { "Android.Widget.", "Android.Views.", "Android.Webkit." }.Select(ns => Find(ns + name, false)).FirstOrDefault(t => t != null);
			return Find(name, false) ?? Find(name, true);
		}
	}

	public partial class InflateException : Exception
	{
		public InflateException(string message) : base(message) { }
	}
}

namespace Android.Views.InputMethods
{
	public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }

	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

	public partial class EditorInfo : Java.Lang.Object { }

	public partial interface IInputConnection { }

	/// <summary>The soft keyboard: shown when an edit field takes focus, hidden by HideSoftInputFromWindow or back.</summary>
	public partial class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			var was = StandIn.Screen.KeyboardShown;
			StandIn.Screen.KeyboardShown = false;
			return was;
		}
	}
}
