/*
 * Gets a GCM instance-ID token for the sender held in app state. A token that differs from the
 * saved preference is subscribed to the app's topic, saved and passed on for server registration.
 * An unchanged token only triggers a conditional re-registration.
 */
using System;
using Android.App;
using Android.Content;
using Android.Gms.Gcm;
using Android.Gms.Iid;
using Android.OS;

namespace DortaZa
{
    public class EvtavikGcmRegistrationService : IntentService
    {
        protected override void OnHandleIntent(Intent intent)
        {
            try
            {
                var appState = (Application as Application).MainAppState;
                string senderId = appState.GcmId1;
                string appId = appState.GcmId2;

                // The token request needs the sender ID and the topic name needs the app ID, so a
                // missing value ends the work quietly.
                if (string.IsNullOrEmpty(senderId) ||
                    string.IsNullOrEmpty(appId))
                    return;

                InstanceID instanceID = InstanceID.GetInstance(Android.App.Application.Context);
                string token = instanceID.GetToken(senderId, GoogleCloudMessaging.InstanceIdScope);

                // With no saved token, the empty default differs from any non-empty token, so the
                // first run takes the subscribe branch.
                var current = PlatformUtils.GetStringPreference(appState.PNGeneral, appState.PKGcmToken, "");
                if (current != token)
                {
                    GcmPubSub pubSub = GcmPubSub.GetInstance(this);
                    pubSub.Subscribe(token, "/topics/" + appId, null);

                    PlatformUtils.SetStringPreference(appState.PNGeneral, appState.PKGcmToken, token);

                    appState.InitRegisterGcmTokenToServer();
                }
                else
                {
                    appState.CheckAndRegisterGcmTokenToServerIfRequired();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
