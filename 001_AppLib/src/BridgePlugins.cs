namespace AppLib {
	using Android.App;
	using Org.Apache.Cordova;
	using Org.Json;
	using System;
	using System.Globalization;
	using System.Reflection;

	/// <summary>
	/// AppWebFragment's Cordova plug-in ("BrowserTabBridge"): each page call runs the fragment's
	/// public method of the action's name.
	/// </summary>
	public class BrowserTabBridgePlugin : CordovaPlugin {
		readonly AppWebFragment fragment;

		public BrowserTabBridgePlugin(AppWebFragment fragment) {
			this.fragment = fragment;
		}

		public override bool Execute(string action, JSONArray args, CallbackContext callbackContext) {
			return BridgeCall.Run(typeof(AppWebFragment), fragment, fragment.RootActivity, action, args, callbackContext);
		}
	}

	/// <summary>
	/// ErpAppWebFragment's Cordova plug-in ("STBridge"): each page call runs the fragment's public
	/// method of the action's name.
	/// </summary>
	public class ErpFragmentPG : CordovaPlugin {
		readonly ErpAppWebFragment fragment;

		public ErpFragmentPG(ErpAppWebFragment fragment) {
			this.fragment = fragment;
		}

		public override bool Execute(string action, JSONArray args, CallbackContext callbackContext) {
			return BridgeCall.Run(typeof(ErpAppWebFragment), fragment, fragment.RootActivity, action, args, callbackContext);
		}
	}

	/// <summary>
	/// Finds the public method that the fragment class declares under the action's name (no
	/// property accessor or lifecycle override) and runs it on the UI thread: arguments in order
	/// from args, the callback where the method takes a CallbackContext, the default where the
	/// page left an argument out. The text that EncryptData/DecryptData return goes back through
	/// the callback. An unknown action gives false.
	/// </summary>
	static class BridgeCall {
		public static bool Run(Type fragmentType, object fragment, Activity activity, string action, JSONArray args, CallbackContext callbackContext) {
			var method = fragmentType.GetMethod(action, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
			if (method == null || method.IsSpecialName || method.GetBaseDefinition() != method)
				return false;
			var parameters = method.GetParameters();
			var values = new object[parameters.Length];
			for (int i = 0, a = 0; i < parameters.Length; i++) {
				var type = parameters[i].ParameterType;
				if (type == typeof(CallbackContext))
					values[i] = callbackContext;
				else if (a < args.Length())
					values[i] = type.IsEnum ? Enum.Parse(type, args.GetString(a++)) : Convert.ChangeType(args.GetString(a++), type, CultureInfo.InvariantCulture);
				else
					values[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
			}
			activity.RunOnUiThread(() => {
				var result = method.Invoke(fragment, values);
				if (action == "EncryptData" || action == "DecryptData")
					callbackContext.Success((string)result);
			});
			return true;
		}
	}
}
