/*
 * Borderless form, centred on screen, that shows the given image bytes as its background and sizes
 * its client area to match that image.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace QuabeRa.Builder.Core.Forms
{
    public class TigerSplashScreen : XtraForm
    {
        public TigerSplashScreen(byte[] image)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            BackgroundImage = Image.FromStream(new MemoryStream(image));
            ClientSize = BackgroundImage.Size;
        }
    }
}
