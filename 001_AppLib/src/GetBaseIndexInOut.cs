/*
 * Defines the request and reply of the base-index call, plus a POST client that presets instCode
 * and version in the base class's In object.
 */
namespace AppLib
{
	public class GetBaseIndexInput
    {
        /// <summary>
        /// The client constructor never sets op, so this initializer alone supplies it.
        /// </summary>
        public string op { get; set; } = "gbi";
        public string instCode { get; set; }
        public int version { get; set; }

    }

    public class GetBaseIndexOutput
    {
        public string bi { get; set; }
    }

    public class GetBaseIndex : AppWebApi<GetBaseIndexInput, GetBaseIndexOutput>
    {
        public GetBaseIndex(string apiUrl, int version, string instCode) : base(apiUrl, "GetBaseIndex", instCode)
        {
            Method = DortaZa.WebApiRequestMethod.Post;
            In.instCode = instCode;
            In.version = version;
        }
    }
}
