using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace DortaZaApp
{
	/// <summary>The device's part: boots the stand-in device with the app, launches its launcher, waits until the app is
	/// idle and prints what the screen shows and what the device log holds.</summary>
	static class Program
	{
		static int Main()
		{
			var output = AppContext.BaseDirectory;
			StandIn.Device.Boot(typeof(MainApplication), typeof(Resource), Path.Combine(output, "Resources"), Path.Combine(output, "Assets"), Path.Combine(output, "device-data"));
			var launcher = typeof(Program).Assembly.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			StandIn.Device.Launch(launcher);
			var code = 0;
			try
			{
				StandIn.Device.WaitIdle(60000);
			}
			catch (TimeoutException e)
			{
				Console.WriteLine(e.Message);
				code = 1;
			}
			Console.Write(StandIn.Screen.Describe());
			lock (StandIn.Device.Log)
				foreach (var line in StandIn.Device.Log)
					Console.WriteLine("Log: " + line);
			return code;
		}
	}
}
