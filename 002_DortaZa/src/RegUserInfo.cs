using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DortaZa
{
    /// <summary>
    /// Stored login details as returned by ApplicationState.GetRegisteredUserInfo.
    /// </summary>
    public class RegUserInfo
    {
        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string mobileNo;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string key;

        [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
        private string token;

        /// <summary>
        /// When filled by GetRegisteredUserInfo, this is never null, but it can be an empty string.
        /// </summary>
        public string MobileNo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mobileNo;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mobileNo = value;
            }
        }

        /// <summary>
        /// When filled by GetRegisteredUserInfo, this holds the "Key" preference, or an empty
        /// string if the preference is absent.
        /// </summary>
        public string Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return key;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                key = value;
            }
        }

        /// <summary>
        /// When filled by GetRegisteredUserInfo, this holds the "Token" preference, or an empty
        /// string if the preference is absent.
        /// </summary>
        public string Token
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return token;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                token = value;
            }
        }
    }
}
