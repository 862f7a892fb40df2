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
        /// <summary>
        /// Session key returned when a public text message is started.
        /// </summary>
        public string sessionkey { get; set; }
    }
}
