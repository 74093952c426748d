/*
 * Hosts the VideoManager server inside a form, so the Windows Forms message loop keeps the process
 * running until the server terminates. The constructor sets up a size- and count-limited log from
 * the start arguments and copies the log and network settings onto the server. It then subscribes
 * to Terminate and starts the server against the GM address. On Terminate, the server is disposed
 * and the form is closed, which ends Application.Run.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CALTETIX.Softphone.DataMeeting.Common;
using CALTETIX.Rtc.RtcApSdk;
using CALTETIX.Rtc.RtcLoggingNet;
using System.IO;

namespace CALTETIX.Softphone.DataMeeting.Video
{
    public class VideoManagerForm : InvisibleForm
    {
        private VideoManager _videoManager;
        private LoggingNet _loggingNet;
        private System.ComponentModel.IContainer components;

        public VideoManagerForm(StartArgument startArgument)
        {
            // The form's log and the server's log share this base path: the configured log
            // directory joined with VideoManager.
            string fileName = Path.Combine(startArgument.LogFilePath, "VideoManager");
            _loggingNet = new LoggingNet(fileName);
            _loggingNet.SetfileCountMax(startArgument.LogCount);
            _loggingNet.SetfileSizeMax(startArgument.LogSize);
            _loggingNet.Information("VideoManagerForm (VideoManager ****** Start ****** )");

            InitializeComponent();

            // VideoManager初期化
            _videoManager = new VideoManager(fileName);
            // These settings must be copied before Start, because Start itself takes only the GM
            // address, the GM port and the two IDs.
            _videoManager.LogLevel = startArgument.LogLevel;
            _videoManager.LocalAddress = startArgument.LocalAddress;
            _videoManager.LocalPortMin = startArgument.LocalPortMin;
            _videoManager.LocalPortMax = startArgument.LocalPortMax;
            _videoManager.Terminate += new ServerTerminateEventHandler(VideoManager_Terminate);

            // 接続情報格納
            _videoManager.Start(
                startArgument.GmIPAddoress,
                startArgument.GmPort,
                startArgument.SlapID,
                startArgument.GroupID);

        }

        /// <summary>
        /// ServerTerminateイベントイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VideoManager_Terminate(object sender, EventArgs e)
        {
            // サーバーを解放
            _videoManager.Dispose();

            // Terminate can arrive off the UI thread, so Close is queued with BeginInvoke. In that
            // case the end message below is logged before the queued close actually runs.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Close));
            }
            else
            {
                Close();
            }

            _loggingNet.Information("VideoManagerForm (****** VideoManager End ******)");
        }

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // VideoManagerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(0, 0);
            this.Name = "VideoManagerForm";
            this.Text = "VideoManagerForm";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
