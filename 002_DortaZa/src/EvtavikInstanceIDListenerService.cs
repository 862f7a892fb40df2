/*
 * Uses the base Instance ID listener service unchanged, with no overrides.
 */
using Android.Content;
using Android.Gms.Iid;

namespace DortaZa
{
    public class EvtavikInstanceIDListenerService : InstanceIDListenerService
    {
    }
}
