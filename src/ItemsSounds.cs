namespace NS_WelsaTec
{
    // Sound events of the items sound bank (items_soundbank.bnk).
    public static class ItemsSounds
    {
        /// <summary>
        /// Values must match the event names in the sound bank exactly.
        /// </summary>
        public const string TimeStopSFX = "TimeStopSFX";
        public const string TimeResumeSFX = "TimeResumeSFX";
    }
}
