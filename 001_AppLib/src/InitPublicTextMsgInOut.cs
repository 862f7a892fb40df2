/*
 * Defines the call that opens a public text message session: InitPublicMsg posts an
 * InitPublicTextMsgInput and gets back a sessionkey.
 */
namespace AppLib
{
    public class InitPublicTextMsgInput
    {
        public string op { get; set; }
        public string instCode { get; set; }
        public int version { get; set; }
        public string mobileNo { get; set; }
        public string key { get; set; }
    }

    public class InitPublicTextMsgOutput
    {
        public string sessionkey { get; set; }
    }

    public class InitPublicMsg : AppWebApi<InitPublicTextMsgInput, InitPublicTextMsgOutput>
    {
        public InitPublicMsg(string apiUrl, int version, string instCode) : base(apiUrl, "InitPublicMsg", instCode)
        {
            Method = DortaZa.WebApiRequestMethod.Post;
            // op is set here because the input class has no default, while mobileNo and key remain
            // for the caller.
            In.op = "InitPublicMsg";
            In.instCode = instCode;
            In.version = version;
        }
    }
}
