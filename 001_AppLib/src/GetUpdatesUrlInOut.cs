/*
 * Defines the updates-URL call: a request whose own constructor presets op, a reply carrying url
 * and publicurl, and a POST client that adds instCode and version.
 */
namespace AppLib
{
	public class GetUpdatesUrlInput
    {
        public string op { get; set; }
        public string instCode { get; set; }
        public int version { get; set; }
        public string mobileNo { get; set; }
        public string key { get; set; }

        /// <summary>
        /// op is fixed here rather than in the GetUpdatesUrl constructor, and mobileNo and key are
        /// left for the caller.
        /// </summary>
        public GetUpdatesUrlInput()
        {
            op = "gdu";
        }
    }

    public class GetUpdatesUrlOutput
    {
        public string url { get; set; }
        public string publicurl { get; set; }
    }

    public class GetUpdatesUrl : AppWebApi<GetUpdatesUrlInput, GetUpdatesUrlOutput>
    {
        public GetUpdatesUrl(string apiUrl, int version, string instCode) : base(apiUrl, "GetUpdatesUrl", instCode)
        {
            Method = DortaZa.WebApiRequestMethod.Post;
            In.instCode = instCode;
            In.version = version;
        }
    }
}
