/*
 * Holds the settings for one alert as plain properties: an action id, two cancel flags, an icon
 * resource, a title, a message and three button labels.
 */
namespace DortaZa {
    public class AlertParams {
        public int AlertActionId { get; set; }
        public bool AlertIsCancelable { get; set; }
        public bool AlertCancelOnTouchOutside { get; set; }
        public int AlertIconResourceId { get; set; }
        public string AlertTitle { get; set; }
        public string AlertMessage { get; set; }
        public string AlertPositiveBtnText { get; set; }
        public string AlertNegativeBtnText { get; set; }
        public string AlertNeutralBtnText { get; set; }
    }
}
