namespace GARRILIX.HDDVR.Shared
{
    /// <summary>
    /// Several names share a value: the first member of each group equals its group base, such as
    /// vlost and vlost1 both being 8.
    /// </summary>
    public enum ALARM_SRC_e : int
    {
        ALARM_EVENT_begin = 0,
        /* Event 0<0~4>: extern sensor*/
        ALARM_EVENT_Sensor1 = 0, /* Alarm in 1, 0 start from 0 */
        ALARM_EVENT_Sensor2 = 1, /* Alarm in 2, 1 */
        ALARM_EVENT_Sensor3 = 2, /* Alarm in 3, 2 */
        ALARM_EVENT_Sensor4 = 3, /* Alarm in 4, 3 */
        /// <summary>
        /// Value 4 is not assigned to any member.
        /// </summary>
        ALARM_SRC_lanc = 5, /* Lanc event 5 */
        ALARM_SRC_spd = 6, /* spd event 6 */
        ALARM_SRC_idle = 7, /* param event 7 */
        /* Event 8<0~3>: vlost */
        ALARM_SRC_vlost = 8, /* Video lost 8 */
        ALARM_SRC_vlost1 = 8, /* Video lost, camera 0 8 */
        ALARM_SRC_vlost2 = 9, /* Video lost, camera 1 9 */
        ALARM_SRC_vlost3 = 10, /* Video lost, camera 2 10 */
        ALARM_SRC_vlost4 = 11, /* Video lost, camera 3 11 */
                               /* Event 16<0~7>: md */
        ALARM_SRC_md = 16, /* Motion detection 16*/
        ALARM_SRC_md1 = 16, /* Motion detection, via camera0 16 */
        ALARM_SRC_md2 = 17, /* Motion detection, via camera1 17 */
        ALARM_SRC_md3 = 18, /* Motion detection, via camera2 18 */
        ALARM_SRC_md4 = 19, /* Motion detection, via camera3 19 */
        ALARM_SRC_md5 = 20, /* Motion detection, via camera4 20 */
        ALARM_SRC_md6 = 21, /* Motion detection, via camera5 21 */
        ALARM_SRC_md7 = 22, /* Motion detection, via camera6 22 */
        ALARM_SRC_md8 = 23, /* Motion detection, via camera7 23 */
        ALARM_SRC_gs = 24, /* gsensor event */
        ALARM_SRC_gsx = 24, /* gsensor event */
        ALARM_SRC_gsy = 25, /* gsensor event */
        ALARM_SRC_gsz = 26,/* gsensor event */
    }
    /// <summary>
    /// Fields follow the AVI main header layout after the length, so their order must be kept.
    /// </summary>
    public struct MainAVIHeader
    {
        /*    enables decoder to skip over MainAVIHeader struct */
        public uint length;
        public uint dwMicroSecPerFrame;
        public uint dwMaxBytesPerSec;
        public uint dwPaddingGranularity;
        public uint dwFlags;
        public uint dwTotalFrames;
        public uint dwInitialFrames;
        public uint dwStreams;
        public uint dwSuggestedBufferSize;
        public uint dwWidth;
        public uint dwHeight;
    }
}
