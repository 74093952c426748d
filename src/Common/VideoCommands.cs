/*
 * Two message bodies in BinaryReader/BinaryWriter layout, with length-prefixed UTF-8 strings and
 * little-endian integers: a port notification read from bytes and a member list written to bytes.
 * Each class carries its own command number.
 */
using System.Collections.Generic;
using System.IO;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// Listenポート通知: string PhoneNo, uint ListenPort
    /// </summary>
    public class VideoClientListenPortNotifyCommand
    {
        public const int COMMAND_ID = 1;

        public string PhoneNo { get; private set; }
        public uint ListenPort { get; private set; }

        public static VideoClientListenPortNotifyCommand DeSerialize(byte[] data)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
            {
                // The fields are read in the order they were written, and an array that is too
                // short throws EndOfStreamException.
                return new VideoClientListenPortNotifyCommand { PhoneNo = reader.ReadString(), ListenPort = reader.ReadUInt32() };
            }
        }
    }

    /// <summary>
    /// メンバーリスト最新化通知: int count, then string PhoneNo, uint Port, uint SSRC for each
    /// </summary>
    public class VideoUserListUpdateNotifyCommand
    {
        public const int COMMAND_ID = 2;

        /// <summary>
        /// Only the values are serialized, never the keys, so each entry's PhoneNo is what
        /// identifies it to the reader.
        /// </summary>
        private readonly Dictionary<string, VideoInfo> _videoInfoList;

        public VideoUserListUpdateNotifyCommand(Dictionary<string, VideoInfo> videoInfoList)
        {
            _videoInfoList = videoInfoList;
        }

        public int CommandID
        {
            get { return COMMAND_ID; }
        }

        public byte[] Serialize()
        {
            MemoryStream stream = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // The count goes first as a 4-byte int, so a reader knows how many triples follow;
                // an empty dictionary gives just those four zero bytes.
                writer.Write(_videoInfoList.Count);
                foreach (VideoInfo videoInfo in _videoInfoList.Values)
                {
                    writer.Write(videoInfo.PhoneNo);
                    writer.Write(videoInfo.Port);
                    writer.Write(videoInfo.SSRC);
                }
            }
            // MemoryStream.ToArray still works after the using block has closed the stream, and
            // the writer has been flushed by then.
            return stream.ToArray();
        }
    }
}
