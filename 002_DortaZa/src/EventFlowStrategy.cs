using Android.Content;

namespace DortaZa
{
    /// <summary>
    /// This enum determines how a sent event will be directed through the
    /// app based on the presence or absence of local and/or global event
    /// handlers.
    /// </summary>
    public enum EventFlowStrategy
    {
        /// <summary>
        /// Mainly used for events that require an instant response from the receiver.
        /// The scope is local and only local event handlers will be in touch with
        /// the event.
        /// </summary>
        LocalOnly,

        /// <summary>
        /// Primarily designed for context-free events, the global strategy delegates
        /// event control to the central broadcast receiver. This prevents local event
        /// handlers from receiving broadcasts.
        /// </summary>
        GlobalOnly,

        /// <summary>
        /// Designed for events that require local and global responses, the 'both'
        /// strategy directs an event to the local response handler for instant action,
        /// while allowing the event to make its way to the application through the
        /// default global event broadcast receiver.
        /// </summary>
        Both,

        /// <summary>
        /// Acts as a fail-safe measure while simultaneously offering the convenience
        /// of instant response from the receiver. The event will first try to find a
        /// positive response from local requests. If a local handler is found, the
        /// event will be rechanneled so that global registrees do not receive the
        /// broadcast. If, however, no local handler is found, the event will channel
        /// through the centralized global broadcast receiver.
        /// </summary>
        GlobalIfNoLocalHandlerExit
    }
}
