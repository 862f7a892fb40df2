/*
 * Simple value object carrying a registered user's mobile number, key and token.
 * ApplicationState.GetRegisteredUserInfo fills all three from saved login preferences. The
 * properties do no validation, so any value, including null or empty, is stored as given.
 */
namespace DortaZa
{
    public class RegUserInfo
    {
        private string mobileNo;

        private string key;

        private string token;

        public string MobileNo
        {
            get
            {
                return mobileNo;
            }
            set
            {
                mobileNo = value;
            }
        }

        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                key = value;
            }
        }

        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
            }
        }
    }
}
