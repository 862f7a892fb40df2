/*
 * Adapts a fragment to the interface Cordova plugins use to reach their host. The only live link
 * is the Activity property, which hands back the fragment's RootActivity on each read. Permission
 * checks always report granted and messages always get a null reply. Permission requests, result
 * callbacks and activity launches return without acting, so a plugin waiting on one of those
 * callbacks gets no answer.
 */
using AppLib;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using Java.Interop;
using Org.Apache.Cordova;
using SQLite;
using Java.Lang;
using Math = System.Math;
using Plugin.FilePicker;
using Java.Util;
using Java.Util.Concurrent;
using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;
using Stream = System.IO.Stream;
using Environment = Android.OS.Environment;
using File = Java.IO.File;
using Exception = System.Exception;
using Console = System.Console;
using Activity = Android.App.Activity;

namespace AppLib
{
    public class ErpAppWebFragmentCordovaInterface : Java.Lang.Object, ICordovaInterface
    {

        /// <summary>
        /// Set once by the constructor through SetFragment and read by Activity through
        /// GetFragment, so a null fragment fails only when Activity is read.
        /// </summary>
        private ErpAppWebFragment fragment;

        private IExecutorService threadPool;

        public ErpAppWebFragmentCordovaInterface(ErpAppWebFragment fragment)
        {
            SetFragment(fragment);
        }

        private ErpAppWebFragment GetFragment()
        {
            return fragment;
        }

        private void SetFragment(ErpAppWebFragment value)
        {
            fragment = value;
        }

        /// <summary>
        /// Answers true for every permission name, including null or empty, without asking the
        /// system.
        /// </summary>
        public bool HasPermission(string p0)
        {
            return true;
        }

        public Java.Lang.Object OnMessage(string p0, Java.Lang.Object p1)
        {
            return null;
        }

        public void RequestPermission(CordovaPlugin p0, int p1, string p2)
        {
        }

        public void RequestPermissions(CordovaPlugin p0, int p1, string[] p2)
        {
        }

        public void SetActivityResultCallback(CordovaPlugin p0)
        {
        }

        public void StartActivityForResult(CordovaPlugin p0, Intent p1, int p2)
        {
        }

        public IExecutorService ThreadPool
        {
            get
            {
                return threadPool;
            }
        }

        /// <summary>
        /// Read on each access rather than cached, so it follows whatever RootActivity the fragment
        /// holds at that moment.
        /// </summary>
        public Activity Activity
        {
            get
            {
                return GetFragment().RootActivity;
            }
        }
    }
}
