namespace DortaZa
{
    /// <summary>
    /// The exists extra is the one AppLib.AppServiceBroadcastReceiver adds to an event it handles,
    /// so it is defined by the same calls.
    /// </summary>
    public static class StringResources
    {
        public static readonly string IntentLocalReceiverExistKey = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(306);
        public static readonly string valueTrue = ttkhap6fItlCkmOJ4w.EXokVoh79jkm8LCy3A.xXnHeYExGd(324);
        public const string LogTagWakeLockSequencial = "DortaZa:SequencialServices";
        public const string LogTagWakeLockConcurrent = "DortaZa:ConcurrentServices";
    }
}
