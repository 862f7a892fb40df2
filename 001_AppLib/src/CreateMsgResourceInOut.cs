/*
 * Describes the request and reply of a message-resource creation call, plus a POST client derived
 * from AppWebApi that presets op, instCode and version in the base class's In object.
 */
namespace AppLib
{
	public class CreateMsgResourceInput
    {
        public string op { get; set; }
        public string instCode { get; set; }
        public int version { get; set; }
        public string mobileNo { get; set; }
        public string key { get; set; }
        public string b64Data { get; set; }
    }

    public class CreateMsgResourceOutput
    {
        public string postresname { get; set; }
    }

    public class CreateMsgResource : AppWebApi<CreateMsgResourceInput, CreateMsgResourceOutput>
    {
        public CreateMsgResource(string apiUrl, int version, string instCode) : base(apiUrl, "CreateMsgResource", instCode)
        {
            Method = DortaZa.WebApiRequestMethod.Post;
            // The constructor leaves mobileNo, key and b64Data unset, so the caller must fill them
            // before sending.
            In.op = "CreateMsgResource";
            In.instCode = instCode;
            In.version = version;
        }
    }
}
