/*
 * Static helpers that turn values into strings, including a UTC timestamp formatted with a decoded
 * pattern.
 */
namespace DortaZa {
    using Android.Runtime;
    using System;
    using System.Globalization;
    using Android.Bluetooth;
    using Android.Content;
    using Android.OS;
    using Android.Views;
    using Android.Widget;

    internal static class Extensions
    {
        public static String ToStringValue(Object v)
        {
            return v.ToString();
        }

        public static String ToIsoUtcString(this DateTime v)
        {
            // Local and unspecified-kind times are shifted to UTC first, and the invariant culture
            // keeps the output the same whatever the device's locale.
            return v.ToUniversalTime().ToString(StringProtection.StringDecoder.Decode(2032), CultureInfo.InvariantCulture);
        }
    }
}
