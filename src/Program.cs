/*
 * Reads the start arguments and shows an error dialog and exits if they cannot be parsed.
 * Otherwise it runs VideoManagerForm with the parsed arguments as the application's message loop.
 */
using System;
using System.Windows.Forms;
using CALTETIX.Softphone.DataMeeting.Common;
using CALTETIX.Rtc.RtcApSdk;
using CALTETIX.Rtc.RtcLoggingNet;

namespace CALTETIX.Softphone.DataMeeting.Video
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            // スタートアップ引数取得
            StartArgument startArg = new StartArgument();

            // GetStartArgument returns false on a parse failure, and the process then ends before
            // visual styles or any form is set up.
            if (startArg.GetStartArgument() == false)
            {
                // 起動引数エラー
                MessageBox.Show("The description of the argument is not correct.", "VideoManagerError");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new VideoManagerForm(startArg));
        }
    }
}
