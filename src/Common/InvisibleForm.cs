using System.Windows.Forms;

namespace CALTETIX.Softphone.DataMeeting.Common
{
    /// <summary>
    /// A form that is never shown. Its window handle is made at once, so that InvokeRequired and
    /// BeginInvoke work from other threads even before Application.Run shows it.
    /// </summary>
    public class InvisibleForm : Form
    {
        public InvisibleForm()
        {
            CreateHandle();
        }

        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(false);
        }
    }
}
