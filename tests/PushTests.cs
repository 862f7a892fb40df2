using System.Linq;
using Android.Content;
using Android.Gms.Gcm;
using DortaZa;
using Xunit;

namespace Tests
{
	public class PushAppState : ApplicationState
	{
		public int Registered, Checked;
		/// <summary>
		/// Counts instead of calling the server, so a first registration can be told from a later
		/// check.
		/// </summary>
		public override void InitRegisterGcmTokenToServer() { Registered++; }
		public override void CheckAndRegisterGcmTokenToServerIfRequired() { Checked++; }
	}

	public class PushApp : DortaZa.Application
	{
		public override void OnCreate()
		{
			base.OnCreate();
			// Set after base.OnCreate, so this state replaces the one the base leaves.
			MainAppState = new PushAppState { GcmId1 = "1234567890", GcmId2 = "inst42", PNGeneral = "general", PKGcmToken = "gcmToken" };
		}
	}

	public class PushTests
	{
		static PushAppState RunRegistration()
		{
			var context = Android.App.Application.Context;
			context.StartService(new Intent(context, typeof(EvtavikGcmRegistrationService)));
			StandIn.Device.WaitIdle();
			return (PushAppState)((PushApp)context).MainAppState;
		}

		// Job 12: the token is fetched, the app's topic subscribed, the token stored and handed to the server once.
		[Fact]
		public void RegistrationStoresTokenSubscribesTopicAndRegistersOnce()
		{
			StandIn.Device.Boot(typeof(PushApp));
			// Subscriptions are static and outlive other tests, so they are cleared first.
			lock (GcmPubSub.Subscriptions) GcmPubSub.Subscriptions.Clear();
			var state = RunRegistration();
			var token = PlatformUtils.GetStringPreference("general", "gcmToken", "");
			Assert.False(string.IsNullOrEmpty(token));
			Assert.Equal(new[] { (token, "/topics/inst42") }, GcmPubSub.Subscriptions.ToArray());
			Assert.Equal((1, 0), (state.Registered, state.Checked));

			// With a token stored, a second run only checks. It neither registers again nor
			// subscribes twice.
			state = RunRegistration();
			Assert.Equal(token, PlatformUtils.GetStringPreference("general", "gcmToken", ""));
			Assert.Single(GcmPubSub.Subscriptions);
			Assert.Equal((1, 1), (state.Registered, state.Checked));

			// Without GcmId1, registration does nothing at all.
			state.GcmId1 = null;
			state = RunRegistration();
			Assert.Single(GcmPubSub.Subscriptions);
			Assert.Equal((1, 1), (state.Registered, state.Checked));
		}
	}
}
