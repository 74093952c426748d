namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// 参加者の映像受信情報
    /// </summary>
    public class VideoInfo
    {
        public string PhoneNo { get; set; }
        public uint Port { get; set; }
        public uint SSRC { get; set; }

        /// <summary>
        /// A participant that reported port 0 is not reachable.
        /// </summary>
        public bool IsValidate()
        {
            return Port != 0;
        }
    }
}
