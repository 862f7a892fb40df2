// Stand-in for Google Play services' cloud messaging (Android.Gms.Gcm: GcmListenerService, GcmPubSub,
// GoogleCloudMessaging; Android.Gms.Iid: InstanceID, InstanceIDListenerService). It signs nobody in: a token is
// derived from the sender id and the device's data folder, so it stays the same on this device, and topic
// subscriptions are recorded where a caller can read them.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Android.Content;
using Android.OS;

namespace Android.Gms.Gcm
{
	public partial class GoogleCloudMessaging
	{
		public const string InstanceIdScope = "GCM";
	}

	public partial class GcmPubSub : Java.Lang.Object
	{
		/// <summary>Every subscription made on this device: (token, topic).</summary>
		public static readonly List<(string Token, string Topic)> Subscriptions = new List<(string Token, string Topic)>();

		public static GcmPubSub GetInstance(Context context) => new GcmPubSub();

		public void Subscribe(string registrationToken, string topic, Bundle extras)
		{
			lock (Subscriptions)
				Subscriptions.Add((registrationToken, topic));
		}
	}

	public abstract partial class GcmListenerService : Android.App.Service
	{
		public virtual void OnDeletedMessages() { }
		public virtual void OnMessageSent(string msgId) { }
		public virtual void OnSendError(string msgId, string error) { }
	}
}

namespace Android.Gms.Iid
{
	public partial class InstanceID : Java.Lang.Object
	{
		public static InstanceID GetInstance(Context context) => new InstanceID();

		/// <summary>The same sender id and scope give the same token on the same device (data folder).</summary>
		public string GetToken(string authorizedEntity, string scope)
		{
			if (string.IsNullOrEmpty(authorizedEntity) || string.IsNullOrEmpty(scope))
				throw new ArgumentException("Sender id and scope are needed");
			using (var sha = SHA256.Create())
			{
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(StandIn.Device.DataDir + "\n" + authorizedEntity + "\n" + scope));
				return Convert.ToBase64String(hash).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			}
		}
	}

	public partial class InstanceIDListenerService : Android.App.Service
	{
	}
}
