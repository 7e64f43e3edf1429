using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.XtraEditors;

namespace QuabeRa.Builder.Core.Forms
{
    public class TigerSplashScreen : ISplashScreen
    {
        XtraForm form = new XtraForm { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterScreen };

        public TigerSplashScreen(byte[] image)
        {
            form.BackgroundImage = Image.FromStream(new MemoryStream(image));
            form.ClientSize = form.BackgroundImage.Size;
        }

        public void Start()
        {
            form.Show();
            Application.DoEvents();
        }

        public void Stop()
        {
            form.Close();
        }
    }
}
