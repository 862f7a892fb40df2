namespace DortaZa
{
    /// <summary>
    /// Bundle keys under which Activity saves a pending alert and reads it back on recreation.
    /// </summary>
    public static class Constants
    {
        public const string ALERT_ACTION_ID_KEY = "DortaZa.Alert.ActionId";
        public const string ALERT_CANCEL_ON_TOUCH_OUTSIDE_KEY = "DortaZa.Alert.CancelOnTouchOutside";
        public const string ALERT_ICON_RESOURCE_ID_KEY = "DortaZa.Alert.IconResourceId";
        public const string ALERT_IS_CANCELABLE_KEY = "DortaZa.Alert.IsCancelable";
        public const string ALERT_MESSAGE_KEY = "DortaZa.Alert.Message";
        public const string ALERT_NEGATIVE_BTN_TEXT_KEY = "DortaZa.Alert.NegativeBtnText";
        public const string ALERT_NEUTRAL_BTN_TEXT_KEY = "DortaZa.Alert.NeutralBtnText";
        public const string ALERT_POSITIVE_BTN_TEXT_KEY = "DortaZa.Alert.PositiveBtnText";
        public const string ALERT_TITLE_KEY = "DortaZa.Alert.Title";
    }
}
