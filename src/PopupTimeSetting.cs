/*
 * Holds one popup duration in milliseconds, shown in seconds, together with the fixed list of
 * choices that the HD audio tab offers.
 */
namespace UIAudioFX
{
    class PopupTimeSetting
    {
        public int DurationMs { get; private set; }
        #region public methods
        public PopupTimeSetting(int durationMs)
        {
            DurationMs = durationMs;
        }

        public override string ToString()
        {
            // Integer division drops the remainder, so 3000 shows as "3" and 1500 would show as
            // "1".
            return (DurationMs / 1000).ToString();
        }
        #endregion
        #region public static members
        /// <summary>
        /// A single shared array; index 0 is the fallback that HDAudioControlTab selects and stores
        /// when the saved value matches no entry.
        /// </summary>
        public static readonly PopupTimeSetting[] DefaultList = new PopupTimeSetting[]
        {
            new PopupTimeSetting(3000),
            new PopupTimeSetting(5000),
            new PopupTimeSetting(8000)
        };
        #endregion

    }

}
