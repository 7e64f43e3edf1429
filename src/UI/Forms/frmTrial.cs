/*
 * Trial dialog showing the remaining count taken from the loaded Software's TrialPeriodDays, a
 * serial box and three buttons. Each button's DialogResult reports the choice: OK to activate, Yes
 * to continue the trial, Cancel to exit.
 */
using System.Windows.Forms;
using DevExpress.XtraEditors;
using QuabeRa.Builder.Core.BusinessObjects;

namespace QuabeRa.Builder.Client.UI.Forms
{
    public class frmTrial : XtraForm
    {
        TextBox serial = new TextBox();

        public frmTrial()
        {
            int uses = SoftwareSingleton.Software.TrialPeriodDays;
            Text = "Trial Version";
            Controls.Add(new FlowLayoutPanel { Dock = DockStyle.Fill, Controls = { new Label { Text = string.Format("{0} use(s) left. Serial:", uses), AutoSize = true }, serial,
                new Button { Text = "Activate", DialogResult = DialogResult.OK },
                new Button { Text = "Continue trial", DialogResult = DialogResult.Yes, Enabled = uses > 0, AutoSize = true },
                new Button { Text = "Exit", DialogResult = DialogResult.Cancel } } });
        }

        /// <summary>
        /// Returns whatever serial the user typed, for the caller to check after the dialog closes.
        /// </summary>
        public string Serial
        {
            get { return serial.Text; }
        }
    }
}
