/*
 * Picks a gesture detector for the running SDK level, attaches the listener and returns it through
 * the common interface.
 */
using System;
using Android.Content;
using System.Runtime.CompilerServices;
using AndroidOS = Android.OS;


namespace AppLib
{
    public sealed class VersionedGestureDetector
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IGestureDetector NewInstance(Context context, IOnGestureListener listener)
        {
            IGestureDetector detector;
            // Below SDK 5 the Cupcake detector is used. SDK 5 to 7 selects Eclair, and SDK 8 or
            // higher selects Froyo. For example, SDK 7 fails the first test and passes the second,
            // which gives Eclair.
            switch ((Int32) Android.OS.Build.VERSION.SdkInt < 5)
            {
                case true:
                    detector = new CupcakeGestureDetector(context);
                    break;
                default:
                    switch ((Int32) Android.OS.Build.VERSION.SdkInt < 8)
                    {
                        case false:
                            detector = new FroyoGestureDetector(context);
                            break;
                        default:
                            detector = new EclairGestureDetector(context);
                            break;
                    }
                    break;
            }
            // The listener is attached before the detector is returned, so callers get an instance
            // that is ready to use.
            detector.SetOnGestureListener(listener);
            return detector;
        }
    }
}
