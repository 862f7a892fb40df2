using Android.Content;

namespace AppLib
{
	/// <summary>
	/// 发送外部消息
	/// </summary>
	public class SendPublicMsgInput
	{
		/// <summary>
		/// 操作
		/// </summary>
		public string op { get; set; } = "SendPublicMsg";
		/// <summary>
		/// 机构号
		/// </summary>
		public string instCode { get; set; }
		/// <summary>
		/// 版本号
		/// </summary>
		public int version { get; set; }
		/// <summary>
		/// 对方手机号
		/// </summary>
		public string mobileNo { get; set; }
		/// <summary>
		/// 向服务器请求到的身份码
		/// </summary>
		public string key { get; set; }
		/// <summary>
		/// 消息标题
		/// </summary>
		public string msgHeader { get; set; }
		/// <summary>
		/// 消息内容
		/// </summary>
		public string msgTextB64 { get; set; }
		/// <summary>
		/// 消息类型：文本、文件、图片、视频
		/// </summary>
		public string msgType { get; set; }
		/// <summary>
		/// 文件资源ID，消息类型为非文本时，需要指定该值
		/// </summary>
		public string msgResId { get; set; }
		/// <summary>
		/// 文件名称，消息类型为非文本时，需要指定该值
		/// </summary>
		public string msgResName { get; set; }
		/// <summary>
		/// 文件大小，消息类型为非文本时，需要指定该值
		/// </summary>
		public string msgResSize { get; set; }
	}
	/// <summary>
	/// 发送外部消息结果
	/// </summary>
	public class SendPublicMsgOutput
	{
		/// <summary>
		/// 会话令牌
		/// </summary>
		public string sessionkey { get; set; }
	}

	/// <summary>
	/// 发送外部消息接口
	/// </summary>
	public class SendPublicMsg : AppWebApi<SendPublicMsgInput, SendPublicMsgOutput>
	{
		public SendPublicMsg(string apiUrl, int version, string instCode) : base(apiUrl, "SendPublicMsg", instCode)
		{
			Method = DortaZa.WebApiRequestMethod.Post;
			In.instCode = instCode;
			In.version = version;
		}
	}

	/// <summary>
	/// 接口交互类
	/// </summary>
	public class AppWebApi<TI, TO> : DortaZa.WebApiBase<TI, TO>
	{
		/// <summary>
		/// Callers pass the base address first and the operation name second; the base constructor
		/// receives them in the other order, so keep both argument lists as they are.
		/// </summary>
		public AppWebApi(string apiUrl, string apiName, string instCode) : base(apiName, apiUrl, instCode)
		{
		}
		public override string GetApiUrl()
		{
			// Joins the parts with no separator, so the base address must end with its own slash.
			// For example, base "svc/" with name "SendPublicMsg" gives "svc/SendPublicMsg.ashx".
			return string.Format("{0}{1}.ashx", base.ApiUrl, base.ApiName);
		}
		/// <summary>
		/// Left empty on purpose, so requests carry no extra headers. Identity travels in the
		/// request body instead, such as the key field of the send request.
		/// </summary>
		public override void OnPreparingRequestHeader(System.Net.WebHeaderCollection headers)
		{
		}
	}

	/// <summary>
	/// 各服务器访问令牌
	/// </summary>
	public class ServerMsgToken
	{
		/// <summary>
		/// 会话分组Id
		/// </summary>
		public int MsgGrpId { get; set; }
		/// <summary>
		/// 会话分组标题
		/// </summary>
		public string MsgGrpTitle { get; set; }
		/// <summary>
		/// 消息前缀
		/// </summary>
		public string MsgPrefix { get; set; }
		/// <summary>
		/// 该服务器用于加密HTTP消息体的秘钥
		/// </summary>
		public string InstKey { get; set; }
		/// <summary>
		/// 服务器机构号
		/// </summary>
		public string InstCode { get; set; }
	}

	/// <summary>
	/// 消息会话
	/// </summary>
	public class MessageSession
	{
		/// <summary>
		/// 客户端平台
		/// </summary>
		public int AppPlatform { get; set; }
		/// <summary>
		/// 会话秘钥
		/// </summary>
		public string SessionKey { get; set; }
		/// <summary>
		/// 会话组ID
		/// </summary>
		public int MsgGrpId { get; set; }
		/// <summary>
		/// 服务器交互秘钥
		/// </summary>
		public string InstKey { get; set; }
		/// <summary>
		/// 服务器机构号
		/// </summary>
		public string InstCode { get; set; }
	}
}
