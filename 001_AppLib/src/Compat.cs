using System;
using Android.OS;
using Android.Views;
using Java.Lang;
using Object = Java.Lang.Object;
using System.Runtime.CompilerServices;


namespace AppLib
{
    public class Compat
    {
        private static readonly int ANIMATION_FRAME_DURATION = 16;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void PostOnAnimation(View view, IRunnable runnable)
        {
            switch ((Int32) Android.OS.Build.VERSION.SdkInt < 16)
            {
                case true:
                    view.PostDelayed(runnable, ANIMATION_FRAME_DURATION);
                    break;
                case false:
                    PostOnAnimationJellyBean(view, runnable);
                    break;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PostOnAnimationJellyBean(View view, Java.Lang.IRunnable runnable)
        {
            view.PostOnAnimation(runnable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetPointerIndex(MotionEventActions action)
        {
            switch ((Int32) Android.OS.Build.VERSION.SdkInt >= 11)
            {
                case true:
                    return GetPointerIndexHoneycomb(action);
                default:
                    return GetPointerIndexEclair(action);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetPointerIndexEclair(MotionEventActions e)
        {
            return ((Int32)e & 0xff00) >> 8;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetPointerIndexHoneycomb(MotionEventActions e)
        {
            return ((Int32)e & 0xff00) >> 8;
        }
    }
}
