/*
 * Schedules work on a view's next animation frame and reads the pointer index packed into a motion
 * event action, choosing the call path from the running SDK level. Callers use only the two public
 * methods, which keep no state between calls.
 */
using System;
using Android.OS;
using Android.Views;
using Java.Lang;
using Object = Java.Lang.Object;


namespace AppLib
{
    public class Compat
    {
        private static readonly int ANIMATION_FRAME_DURATION = 16;
        
        public static void PostOnAnimation(View view, IRunnable runnable)
        {
            // Below SDK 16 the runnable is posted with a fixed delay instead of being tied to the
            // frame schedule.
            if ((Int32) Android.OS.Build.VERSION.SdkInt < 16)
            {
                view.PostDelayed(runnable, ANIMATION_FRAME_DURATION);
            }
            else
            {
                PostOnAnimationJellyBean(view, runnable);
            }
        }


        private static void PostOnAnimationJellyBean(View view, Java.Lang.IRunnable runnable)
        {
            view.PostOnAnimation(runnable);
        }

        public static int GetPointerIndex(MotionEventActions action)
        {
            if ((Int32) Android.OS.Build.VERSION.SdkInt >= 11)
            {
                return GetPointerIndexHoneycomb(action);
            }
            else
            {
                return GetPointerIndexEclair(action);
            }
        }

        private static int GetPointerIndexEclair(MotionEventActions e)
        {
            // Bits 8–15 of the action hold the pointer index. For example, action 0x0105 gives
            // (0x0105 & 0xff00) >> 8 = 1.
            return ((Int32)e & 0xff00) >> 8;
        }

        private static int GetPointerIndexHoneycomb(MotionEventActions e)
        {
            // Computes the same result as the Eclair variant, so both SDK branches return equal
            // values.
            return ((Int32)e & 0xff00) >> 8;
        }
    }
}
