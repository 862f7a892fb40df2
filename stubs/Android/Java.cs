// Stand-in for the Java side of the Android runtime (Java.Lang, Java.IO, Java.Util.Concurrent, Java.Interop):
// the base object every bound Android class derives from, runnables, classes by CLR type, files by path, and the
// Java exception types that the framework stand-ins throw.
using System;

namespace Java.Lang
{
	/// <summary>Base of the bound Android classes. There is no Java peer here: Dispose only marks the object.</summary>
	public partial class Object : IDisposable
	{
		public Object() { }
		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }

		public IntPtr Handle { get; }
		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			Dispose(true);
			IsDisposed = true;
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing) { }
	}

	public partial interface IRunnable
	{
		void Run();
	}

	public partial class Runnable : Object, IRunnable
	{
		readonly Action action;
		public Runnable(Action action) { this.action = action; }
		public void Run() => action?.Invoke();
	}

	/// <summary>A Java class, here the CLR type it stands for.</summary>
	public partial class Class : Object
	{
		Class(Type type) { Type = type; }
		public Type Type { get; }
		public string Name => Type.FullName;
		public static Class FromType(Type type) => new Class(type ?? throw new ArgumentNullException(nameof(type)));
		public override string ToString() => "class " + Name;
	}

	public partial class Exception : System.Exception
	{
		public Exception() { }
		public Exception(string message) : base(message) { }
	}

	public partial class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string message) : base(message) { }
	}

	public partial class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException(string message) : base(message) { }
	}

	public partial class IllegalStateException : RuntimeException
	{
		public IllegalStateException(string message) : base(message) { }
	}

	public partial class ClassCastException : RuntimeException
	{
		public ClassCastException(string message) : base(message) { }
	}

	public partial class SecurityException : RuntimeException
	{
		public SecurityException(string message) : base(message) { }
	}
}

namespace Java.IO
{
	/// <summary>A file by path (nothing is opened).</summary>
	public partial class File : Java.Lang.Object
	{
		public File(string path) { Path = path ?? throw new ArgumentNullException(nameof(path)); }
		public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name)) { }
		public File(string dirPath, string name) : this(System.IO.Path.Combine(dirPath, name)) { }

		public string Path { get; }
		public string AbsolutePath => System.IO.Path.GetFullPath(Path);
		public string Name => System.IO.Path.GetFileName(Path);
		public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
		public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;
		public override string ToString() => Path;
	}

	public partial class IOException : Java.Lang.Exception
	{
		public IOException(string message) : base(message) { }
	}

	public partial class FileNotFoundException : IOException
	{
		public FileNotFoundException(string message) : base(message) { }
	}
}

namespace Java.Util.Concurrent
{
	public partial interface IExecutorService { }
}

namespace Java.Interop
{
	/// <summary>Marks a method exported to Java under a name; nothing reads it here.</summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, AllowMultiple = false)]
	public partial class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
		public ExportAttribute(string name) { Name = name; }
		public string Name { get; }
	}
}
