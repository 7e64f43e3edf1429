/*
 * Declares the persistent classes that describe a generated application: a Software record owns
 * custom BOs, and each BO owns BOPropertys. Owned objects are found by querying the session for
 * rows whose reference points back to the owner. Two static holders keep the loaded Software and
 * the Singleton settings record for the whole process. LoadSoftware and LoadInstance must run
 * before code reads SoftwareSingleton.Software or TSBSingleton.TSB.
 */
using System.Collections.Generic;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;

namespace QuabeRa.Builder.Core.BusinessObjects
{
    public static class SoftwareSingleton
    {
        public enum SoftwareNameType { Main }

        public static Assembly assembly;
        public static SoftwareNameType SoftwareName;
        public static bool CustomizeLayout;
        public static Software Software;

        public static void LoadSoftware(Session session)
        {
            // Null criteria takes the first Software found; on a database with no Software row
            // this leaves Software null for every later reader.
            Software = session.FindObject<Software>(null);
        }
    }

    public static class TSBSingleton
    {
        public static string Database;
        public static Singleton TSB;

        public static void LoadInstance(Session session)
        {
            TSB = Singleton.GetInstance(session);
        }
    }

    public class Software : BaseObject
    {
        public string SoftwareTitle { get; set; }
        public string TrialActivationSerial { get; set; }
        public bool SoftwareAddOn { get; set; }
        public int TrialPeriodDays { get; set; }
        public bool Security { get; set; }
        public bool Customizable { get; set; }
        public byte[] ImageSplashScreen { get; set; }

        public List<BO> CustomObjects
        {
            // Each read runs a fresh query for BO rows whose Software reference is this object, so
            // the list is a snapshot and adding to it stores nothing; the object must already
            // belong to a session.
            get { return Session.GetObjects(typeof(BO), new CriteriaOperator("Software", this)).ConvertAll(o => (BO)o); }
        }
    }

    public class BO : BaseObject
    {
        public Software Software { get; set; }
        public string BOName { get; set; }
        public bool AuditTrail { get; set; }

        public List<BOProperty> Properties
        {
            // Like CustomObjects, this re-queries on every read, here for BOProperty rows that
            // reference this BO.
            get { return Session.GetObjects(typeof(BOProperty), new CriteriaOperator("BO", this)).ConvertAll(o => (BOProperty)o); }
        }
    }

    public class BOProperty : BaseObject
    {
        public BO BO { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// Holds a C# type name that ClassCompile splices into generated source unchanged.
        /// </summary>
        public string PropertyType { get; set; }
    }

    public class Singleton : BaseObject
    {
        public string DatabaseLocation { get; set; }
        public bool LocalDatabase { get; set; }

        /// <summary>
        /// Creates and saves the record on first use, so callers never get null; the first call on
        /// an empty database writes a row.
        /// </summary>
        public static Singleton GetInstance(Session session)
        {
            Singleton instance = session.FindObject<Singleton>(null);
            if (instance == null)
                session.Save(instance = new Singleton());
            return instance;
        }
    }

    public class BOPropertyItem : BaseObject
    {
    }

    public class Calculation : BaseObject
    {
    }

    public class BORelation : BaseObject
    {
    }

    public class StaticHyperlink : BaseObject
    {
    }

    public class StaticImage : BaseObject
    {
    }

    public class StaticText : BaseObject
    {
    }

    public class Browser : BaseObject
    {
    }
}
