/*
 * Tracks video clients that report their listen ports and broadcasts the clients that are ready.
 * Receive decodes each port notification and passes the phone number and port to
 * VideoInfoDictionary. That dictionary stores one record per phone number and gives each new
 * number an SSRC value from a counter seeded from the time of day. The records that pass
 * IsValidate are then serialized and sent through the base server's Send. The Boot, Error and
 * UserLogout handlers are attached but have empty bodies, and GM updates are only logged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using CALTETIX.Softphone.DataMeeting.Common;
using CALTETIX.Rtc.RtcApSdk;
using CALTETIX.Rtc.RtcLoggingNet;

namespace CALTETIX.Softphone.DataMeeting.Video
{
    class VideoManager : RtcApSdkServer
    {
        private LoggingNet _loggingNet;

        /// <summary>
        /// Keyed by phone number. Receive adds or updates entries here, and no code in this class
        /// removes them.
        /// </summary>
        private VideoInfoDictionary _videoInfoDictionary = new VideoInfoDictionary();

        public VideoManager(string logFileName)
            : base(logFileName)
        {
            base.Boot += new ServerBootEventHandler(VideoManager_Boot);
            base.Error += new ServerErrorEventHandler(VideoManager_Error);
            base.UserLogout += new ServerUserLogoutEventHandler(VideoManager_UserLogout);

            _loggingNet= new LoggingNet(logFileName);
            _loggingNet.SetfileName("VideoManager.cs");
            _loggingNet.SetfunctionName("VideoManager");

        }

        /// <summary>
        /// Bootイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoManager_Boot(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Errorイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoManager_Error(object sender, ServerErrorEventArgs e)
        {
        }

        /// <summary>
        /// UserLogoutイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoManager_UserLogout(object sender, ServerUserInfoEventArgs e)
        {
        }

     
        /// <summary>
        /// 受信処理
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="receiveData"></param>
        protected override void Receive(int commandID, byte[] receiveData)
        {
            // Only the listen-port notification is handled; any other command ID falls through the
            // switch and is ignored.
            switch (commandID)
            {
                // Listenポート通知
                case VideoClientListenPortNotifyCommand.COMMAND_ID:
                    VideoClientListenPortNotifyCommand notifyCommand =
                        VideoClientListenPortNotifyCommand.DeSerialize(receiveData);

                    // Update returns the stored record for both new and already known phone
                    // numbers, so the list is rebuilt on each notification even when the port did
                    // not change.
                    VideoInfo videoInfo
                        = _videoInfoDictionary.Update(notifyCommand.PhoneNo, notifyCommand.ListenPort);
                    if (videoInfo != null)
                    {
                        // メンバーリスト最新化通知
                        Dictionary<String, VideoInfo> videoInfoList = _videoInfoDictionary.GetValidateList();
                        // GetValidateList returns null instead of an empty dictionary when no
                        // client is valid, so nothing is sent until at least one record passes
                        // IsValidate.
                        if (videoInfoList != null)
                        {
                            VideoUserListUpdateNotifyCommand notify =
                                new VideoUserListUpdateNotifyCommand(videoInfoList);
                            // Each time, the whole valid list is serialized, not only the entry
                            // that changed.
                            base.Send(null, new string[] { base.ServerID },
                                notify.CommandID, notify.Serialize());
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// GM更新情報受信イベントハンドラ
        /// </summary>
        /// <param name="commandID"></param>
        /// <param name="receiveData"></param>
        protected override void GMReceive(int commandID, byte[] receiveData)
        {
            _loggingNet.Debug(String.Format("GMReceive Command:[{0}]", commandID));
        }

    }

    /// <summary>
    /// クライアント情報リストクラス
    /// </summary>
    class VideoInfoDictionary : Dictionary<string, VideoInfo>
    {
        /// <summary>
        /// The SSRC for the next new phone number. It is incremented after each addition, so new
        /// entries get consecutive values.
        /// </summary>
        private uint _lastSSRC;
        
        /// <summary>
        /// コンストラクタクラス
        /// </summary>
        internal VideoInfoDictionary()
        {
            //初回のSSRCの設定
            _lastSSRC = (uint)DateTime.Now.TimeOfDay.TotalSeconds * 10;
        }

        /// <summary>
        /// 情報更新
        /// </summary>
        /// <param name="phoneNo"></param>
        /// <param name="port"></param>
        internal VideoInfo Update(string phoneNo, uint port)
        {
            VideoInfo videoInfo = null;
            // A known phone number keeps its original SSRC and only its port is overwritten, so
            // re-registering does not use up a new SSRC.
            if (ContainsKey(phoneNo))
            {
                videoInfo = base[phoneNo];
                if (videoInfo.Port != port)
                {
                    videoInfo.Port = port;
                }
            }
            else
            {
                videoInfo = new VideoInfo();
                videoInfo.PhoneNo = phoneNo;
                videoInfo.Port = port;
                // With a seed of 36000, the first new phone gets 36000 and the second gets 36001.
                videoInfo.SSRC = _lastSSRC;

                base.Add(phoneNo, videoInfo);

                // SSRCの更新
                _lastSSRC++;
            }

            return videoInfo;
        }

        /// <summary>
        /// 相手可能リスト取得
        /// </summary>
        /// <returns></returns>
        internal Dictionary<string, VideoInfo> GetValidateList()
        {
            Dictionary<string, VideoInfo> validateList = new Dictionary<string, VideoInfo>();
            // Keeps the records whose IsValidate returns true, keyed again by their PhoneNo.
            foreach (VideoInfo videoInfo in this.Values)
            {
                if (videoInfo.IsValidate())
                {
                    validateList.Add(videoInfo.PhoneNo, videoInfo);
                }
            }

            if(validateList.Count== 0)
            {
                return null;
            }

            return validateList;
        }
    }
}
