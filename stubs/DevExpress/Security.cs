// Stand-in for DevExpress XAF security: users and roles in the object store, and a plain logon window.
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.XtraEditors;

namespace DevExpress.ExpressApp.Security
{
    public static class EditModelPermission
    {
        public static bool AlwaysGranted { get; set; }
    }

    public class SecuritySystemRole : BaseObject
    {
        public string Name { get; set; }
    }

    public class SecuritySystemUser : BaseObject
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public SecuritySystemRole Role { get; set; }
    }

    public abstract class AuthenticationBase
    {
        public abstract SecuritySystemUser Authenticate(Session session);
    }

    public class AuthenticationStandard : AuthenticationBase
    {
        public override SecuritySystemUser Authenticate(Session session)
        {
            while (true)
            {
                XtraForm form = new XtraForm { Text = "Log On" };
                TextBox userName = new TextBox();
                TextBox password = new TextBox { PasswordChar = '*' };
                FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill };
                panel.Controls.AddRange(new Control[] { new Label { Text = "User Name:" }, userName, new Label { Text = "Password:" }, password,
                    new Button { Text = "Log On", DialogResult = DialogResult.OK }, new Button { Text = "Cancel", DialogResult = DialogResult.Cancel } });
                form.Controls.Add(panel);
                if (form.ShowDialog() != DialogResult.OK)
                    return null;
                SecuritySystemUser user = session.FindObject<SecuritySystemUser>(new CriteriaOperator("UserName", userName.Text));
                if (user != null && (user.Password ?? string.Empty) == password.Text)
                    return user;
                XtraMessageBox.Show("The user name or password is wrong.", "Log On");
            }
        }
    }

    public class SecuritySimple
    {
        AuthenticationBase authentication;

        public SecuritySimple(AuthenticationBase authentication)
        {
            this.authentication = authentication;
        }

        public bool Logon(Session session)
        {
            return authentication.Authenticate(session) != null;
        }
    }
}
