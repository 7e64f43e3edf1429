/*
 * Seeds the built-in administrator account and supplies two security objects. One is a plain
 * SecuritySimple; the other's logon succeeds without any dialog whenever a user named Admin
 * exists. CheckRoles should run before AutoLoginSecurity is used, because on a database with no
 * Admin its logon fails.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo;

namespace QuabeRa.Builder.Core.Security
{
    public static class TigerSecurity
    {
        public static void CheckRoles(Session session)
        {
            SecuritySystemRole role = session.FindObject<SecuritySystemRole>(new CriteriaOperator("Name", "Administrators"));
            if (role == null)
                session.Save(role = new SecuritySystemRole { Name = "Administrators" });
            // Both lookups keep the seeding idempotent: repeated runs reuse the role and leave
            // exactly one Admin user, whose password is empty.
            if (session.FindObject<SecuritySystemUser>(new CriteriaOperator("UserName", "Admin")) == null)
                session.Save(new SecuritySystemUser { UserName = "Admin", Password = "", Role = role });
        }

        public static SecuritySimple GetSecurity()
        {
            return new SecuritySimple();
        }

        public static SecuritySimple GetAutoLoginSecurity()
        {
            return new AutoLoginSecurity();
        }

        class AutoLoginSecurity : SecuritySimple
        {
            public override bool Logon(Session session)
            {
                // No password is checked; only the existence of the Admin user decides the result.
                return session.FindObject<SecuritySystemUser>(new CriteriaOperator("UserName", "Admin")) != null;
            }
        }
    }
}
