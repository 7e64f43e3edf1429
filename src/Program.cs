/*
 * Starts a Windows desktop client over a VistaDB file database. Main picks the database file path
 * from a command-line argument, a debugging default or the local configuration, then hands it to
 * RunSoftware. On the normal path it first applies any restore or repair request stored in the
 * network configuration. UpdateDatabase then places and merges a database file shipped in the
 * startup folder. LoadSingleton opens a session on the chosen file and loads the singletons that
 * RunSoftware later reads for the trial check, security, splash screen and title. Static fields
 * carry the configuration and that session between these steps, so LoadSingleton has to run before
 * RunSoftware.
 */
using System;
using System.Windows.Forms;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Security;
using System.Diagnostics;
using QuabeRa.Builder.Core.Builder;
using System.IO;
using QuabeRa.Builder.Core.Forms;
using QuabeRa.Builder.Core.Templates;
using QuabeRa.Builder.Core.Factory;
using DevExpress.ExpressApp.Xpo;
using QuabeRa.Builder.Core.BusinessObjects;
using QuabeRa.Builder.Core.Model;
using DevExpress.ExpressApp.Model;
using DevExpress.XtraEditors;
using System.Data;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using QuabeRa.Builder.Core.Security;
using System.Reflection;
using DevExpress.Persistent.AuditTrail;
using QuabeRa.Builder.Client.UI.Forms;
using QuabeRa.Providers;
using DevExpress.Skins;
using System.Resources;
using System.Xml.Serialization;

namespace QuabeRa.Builder.Client
{
	static class Program
	{
        /// <summary>
        /// Created in RunSoftware; the audit handler and the object space provider handler both
        /// read its Connection.
        /// </summary>
        static QuabeRaBuilderClient application;
        static ClientConfiguration client;
        static NetworkConfiguration network;
        /// <summary>
        /// Replaced on every LoadSingleton call and later passed to TigerSecurity.CheckRoles, so it
        /// points at whichever file was loaded last.
        /// </summary>
        static Session session;

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Model editing is granted unconditionally only while a debugger is attached.
            EditModelPermission.AlwaysGranted = Debugger.IsAttached;
            SkinManager.EnableFormSkins();
            SoftwareSingleton.SoftwareName = SoftwareSingleton.SoftwareNameType.Main;
            // Registered before any call to GetVistaDBConnection, which every path below makes.
            VistaDBProvider.Register();
            
            // Read up front because the configured branch below uses its LocalDatabase,
            // DatabaseLocation, RestoreDatabase and RepairDatabase flags.
            network = NetworkConfiguration.GetLocalConfigFile();

            // A first argument is taken as the database path and opened for layout customizing,
            // skipping restore, repair and UpdateDatabase.
            if (args.Length > 0)
            {
                SoftwareSingleton.CustomizeLayout = true;
                TSBSingleton.Database = args[0];
                LoadSingleton();

                RunSoftware(TSBSingleton.Database);
            }
            else
            {
                // Under a debugger the same shortcut is used with a fixed file, and the method
                // returns before the configured startup steps.
                if (Debugger.IsAttached)
                {
                    TSBSingleton.Database = @"C:\Users\DevUser\Desktop\layouts\sample.tsb";
                    SoftwareSingleton.CustomizeLayout = true;
                    network = NetworkConfiguration.GetLocalConfigFile();
                    client = ClientConfiguration.GetLocalConfigFile();
                    LoadSingleton();

                    RunSoftware(TSBSingleton.Database);
                    return;
                }

                SoftwareSingleton.CustomizeLayout = false;
                client = ClientConfiguration.GetLocalConfigFile();
                // This is a per-software folder, so SoftwareID 12 gives
                // ...\TSbuilder\TSbuilder_12\ZenbeVo.TSB.
                if (network.LocalDatabase)
                    TSBSingleton.Database = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\TSbuilder\\TSbuilder_" + client.SoftwareID + "\\ZenbeVo.TSB";
                else
                    TSBSingleton.Database = network.DatabaseLocation;

                // Restore also clears the repair flag before the check below, so a run that
                // restores never packs the database in the same start.
                if (network.RestoreDatabase)
                {
                    RestoreDatabase();
                    network.RestoreDatabase = false;
                    network.RepairDatabase = false;
                    NetworkConfiguration.SaveLocalConfigFile(network);
                }

                // Flags are cleared and saved right after each step, so a request runs once even
                // when the step itself reported an error.
                if (network.RepairDatabase)
                {
                    RepairDatabase();
                    network.RepairDatabase = false;
                    NetworkConfiguration.SaveLocalConfigFile(network);
                }

                // Runs after restore and repair so that any merge works on the restored or packed
                // file.
                UpdateDatabase();

                RunSoftware(TSBSingleton.Database);
            }
        }

        /// <summary>
        /// Copies Backup.bkp from the startup folder over the current database and then deletes the
        /// backup, reporting any error in a message box.
        /// </summary>
        private static void RestoreDatabase()
        {
            try
            {
                string restore = string.Format("{0}\\Backup.bkp", Application.StartupPath);

                if(File.Exists(restore))
                {
                    // The backup is copied only over an existing database file; when that file is
                    // missing, the backup is still deleted and nothing is copied.
                    if (File.Exists(TSBSingleton.Database))
                    {
                        File.Copy(restore, TSBSingleton.Database, true);
                    }

                    File.Delete(restore);
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Packs the database file through the DDA engine; any failure is reported as a repair
        /// failure telling users to log off.
        /// </summary>
        private static void RepairDatabase()
        {
            try
            {
                // open a new connection
                VistaDB.Provider.VistaDBConnection.ClearAllPools();
                // Pools are cleared on the line above so that pooled connections from this process
                // do not hold the file during the pack.
                var ddaEngine = VistaDB.DDA.VistaDBEngine.Connections.OpenDDA();
                ddaEngine.PackDatabase(TSBSingleton.Database, "DATABASE_PASSWORD_PLACEHOLDER", false, null);
            }
            catch
            {
                XtraMessageBox.Show("Database repair failed.  Please make sure everyone is logged off before trying again.", "Repair Failure");
            }
        }

        static void RunSoftware(string path)
        {
            try
            {
                Address.SetFullAddressFormat("City: {City}, Street: {Street}, State {StateProvince}", "City + Street");

                application = new QuabeRaBuilderClient();
                application.Connection = QuabeRa.Builder.Core.Factory.Connection.GetVistaDBConnection(path);

                // The handler looks up types in SoftwareSingleton.assembly, which is built on the
                // next line before Start can raise the event.
                AuditTrailService.Instance.CustomizeAuditTrailSettings += new CustomizeAuditSettingsEventHandler(Instance_CustomizeAuditTrailSettings);

                SoftwareSingleton.assembly = ClassCompile.ClassBuilder();

                // The trial dialog appears only when software is loaded, carries an activation
                // serial and is not yet marked as an add-on; declining it exits the application.
                if (SoftwareSingleton.Software != null && !string.IsNullOrEmpty(SoftwareSingleton.Software.TrialActivationSerial) && !SoftwareSingleton.Software.SoftwareAddOn)
                    if (!ShowTrialWindow())
                    {
                        application.Exit();
                        return;
                    }

                // Uses the session from the most recent LoadSingleton call.
                TigerSecurity.CheckRoles(session);

                // The Security flag of the loaded software chooses between a login security and
                // automatic login.
                if (SoftwareSingleton.Software.Security)
                    application.Security = TigerSecurity.GetSecurity();
                else
                    application.Security = TigerSecurity.GetAutoLoginSecurity();
            
                if(SoftwareSingleton.Software.ImageSplashScreen != null)
                {
                    application.SplashScreen = new TigerSplashScreen(SoftwareSingleton.Software.ImageSplashScreen);
                }
                                                               
				// Subscribed before Setup so that the handler can overwrite the model title once
				// setup has built the model.
				application.SetupComplete += application_SetupComplete;
                application.Setup(SoftwareSingleton.Software.SoftwareTitle, new ObjectSpaceProviderSimple(new TigerConnectionDataProvider(application.Connection)));

                application.FrameTemplateFactory = new RibbonTemplateFactory(application); 
               
				application.Start();
            }
            catch (Exception e)
            {
                application.HandleException(e);
            }
        }

		/// <summary>
		/// Writes the loaded software's title into the Title attribute of the application model's
		/// root node.
		/// </summary>
		private static void application_SetupComplete(object sender, EventArgs e)
		{
			XafApplication xafApplication = (XafApplication)sender;
			xafApplication.Model.RootNode.SetAttribute("Title", SoftwareSingleton.Software.SoftwareTitle);
		}

        /// <summary>
        /// Places a shipped database file, reloads the singletons and merges updates; every
        /// exception is swallowed so startup continues with the existing file.
        /// </summary>
        static void UpdateDatabase()
        {
            try
            {
                FileInfo fi = new FileInfo(TSBSingleton.Database);

                if (!Directory.Exists(fi.DirectoryName))
                    Directory.CreateDirectory(fi.DirectoryName);

                // An older Client.TSB in the startup folder is first renamed to ZenbeVo.TSB so
                // that both names take the steps below.
                if (File.Exists(string.Format("{0}\\Client.TSB", Application.StartupPath)))
                    File.Move(string.Format("{0}\\Client.TSB", Application.StartupPath), string.Format("{0}\\ZenbeVo.TSB", Application.StartupPath));
                
                // Move new TSB to remote location
                if (File.Exists(string.Format("{0}\\ZenbeVo.TSB", Application.StartupPath)) && (!File.Exists(TSBSingleton.Database)))
                    File.Move(string.Format("{0}\\ZenbeVo.TSB", Application.StartupPath), TSBSingleton.Database);

                // Reloaded after the file moves so that the singletons read whatever file now sits
                // at the database path.
                LoadSingleton();

                // move local database (not default)
                if (!string.IsNullOrEmpty(TSBSingleton.TSB.DatabaseLocation))
                {
                    // A location stored inside the database is moved into the network
                    // configuration and cleared in the database; TSBSingleton.Database is not
                    // reassigned here, so the new location applies only from the next start.
                    network.DatabaseLocation = TSBSingleton.TSB.DatabaseLocation;
                    network.LocalDatabase = TSBSingleton.TSB.LocalDatabase;
                    TSBSingleton.TSB.DatabaseLocation = string.Empty;
                    NetworkConfiguration.SaveLocalConfigFile(network);
                    TSBSingleton.TSB.Save();
                }

                // Update database if tsb files are in same location and software is not customizable
                if (File.Exists(string.Format("{0}\\ZenbeVo.TSB", Application.StartupPath)) && File.Exists(TSBSingleton.Database) && !SoftwareSingleton.Software.Customizable)
                {
                    // Reached only when the shipped file was not moved above, because the target
                    // already existed; the merged file is then deleted so the merge happens once.
                    CloneUpdates(string.Format("{0}\\ZenbeVo.TSB", Application.StartupPath), TSBSingleton.Database);
                    File.Delete(string.Format("{0}\\ZenbeVo.TSB", Application.StartupPath));
                }
            }
            catch (Exception)
            {
                // ignore - could be network error.  Just open database as is.   
            }
        }

        /// <summary>
        /// Opens a new XPO session on TSBSingleton.Database with a fresh reflection dictionary and
        /// loads TSBSingleton and SoftwareSingleton from it.
        /// </summary>
        static void LoadSingleton()
        {
            session = new Session(new ReflectionDictionary());
            session.Connection = QuabeRa.Builder.Core.Factory.Connection.GetVistaDBConnection(TSBSingleton.Database);
            TSBSingleton.LoadInstance(session);
            SoftwareSingleton.LoadSoftware(session);
        }

        /// <summary>
        /// Merges objects from the database at newDataPath into the one at oldDataPath; only the
        /// old side's unit of work is committed, so changes land in oldDataPath.
        /// </summary>
        static void CloneUpdates(string newDataPath, string oldDataPath)
        {
            IDbConnection conn = QuabeRa.Builder.Core.Factory.Connection.GetVistaDBConnection(newDataPath);
            // SchemaOnly lets XPO create missing tables in either file for the XAF types before
            // objects are read.
            IDataLayer dal = XpoDefault.GetDataLayer(conn, XafTypesInfo.XpoTypeInfoSource.XPDictionary, DevExpress.Xpo.DB.AutoCreateOption.SchemaOnly);

            ObjectSpace os = new ObjectSpace(new UnitOfWork(dal), XafTypesInfo.Instance);
            Software sw = os.Session.FindObject<Software>(null);

            IDbConnection oldConn = QuabeRa.Builder.Core.Factory.Connection.GetVistaDBConnection(oldDataPath);

            IDataLayer oldDal = XpoDefault.GetDataLayer(oldConn, XafTypesInfo.XpoTypeInfoSource.XPDictionary, DevExpress.Xpo.DB.AutoCreateOption.SchemaOnly);
            using (UnitOfWork oldUnitOfWork = new UnitOfWork(oldDal))
            {
                // Deletions are synced for nine types before any Update call, and all of it goes
                // through one unit of work committed once at the end.
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(BO), oldUnitOfWork);
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(StaticHyperlink), oldUnitOfWork);
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(StaticImage), oldUnitOfWork);
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(StaticText), oldUnitOfWork);
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(Browser), oldUnitOfWork);
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(BOProperty), oldUnitOfWork);	
				SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(BOPropertyItem), oldUnitOfWork);
				SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(Calculation), oldUnitOfWork);
                SoftwareUpdateHelper.SyncDeletedObjects(os.Session, typeof(BORelation), oldUnitOfWork);

                // The returned object is the old database's counterpart of the new Software, which
                // SyncBOObjects then compares against the new one.
                Software oldSoftware = (Software)SoftwareUpdateHelper.Update(os.Session, sw, oldUnitOfWork);
                SoftwareUpdateHelper.SyncBOObjects(sw, oldSoftware);
                SoftwareUpdateHelper.Update(os.Session, Singleton.GetInstance(os.Session), oldUnitOfWork);

                oldUnitOfWork.CommitChanges();
            }
            conn.Close();
            oldConn.Close();
        }

        /// <summary>
        /// Loops the trial dialog until a matching serial or a trial use is accepted, returning
        /// false as soon as the dialog closes with any other result.
        /// </summary>
        static bool ShowTrialWindow()
        {
            frmTrial frm;
            bool accepted = false;
            while (!accepted)
            {
                frm = new frmTrial();
                DialogResult result = frm.ShowDialog();

                switch (result)
                {
                    case DialogResult.OK:
                        // A wrong serial shows a message and the loop opens a fresh dialog.
                        if (frm.Serial == SoftwareSingleton.Software.TrialActivationSerial)
                        {
                            SoftwareSingleton.Software.SoftwareAddOn = true;
                            accepted = true;
                        }
                        else
                            XtraMessageBox.Show("Serial did not match.", "Activation Error");
                        break;
                    case DialogResult.Yes:
                        // Each trial start uses one day; with TrialPeriodDays at 5 the count drops
                        // to 4 and the message reads "You have 4 more use(s) before your trial
                        // ends".
                        SoftwareSingleton.Software.TrialPeriodDays -= 1;
                        XtraMessageBox.Show(string.Format("You have {0} more use(s) before your trial ends", SoftwareSingleton.Software.TrialPeriodDays), "Trial Version");
                        accepted = true;
                        break;
                    default:
                        return false;
                }
                frm.Dispose();
            }

            frm = null;
            // The changed add-on flag or trial count is saved only outside layout customizing, so
            // starts with a path argument or under a debugger leave the stored count unchanged.
            if (!SoftwareSingleton.CustomizeLayout)
                SoftwareSingleton.Software.Save();

            return true;
        }

        /// <summary>
        /// Limits auditing to compiled classes of custom objects that have AuditTrail set; all
        /// default settings are cleared first.
        /// </summary>
        static void Instance_CustomizeAuditTrailSettings(object sender, CustomizeAuditTrailSettingsEventArgs e)
        {
            e.AuditTrailSettings.Clear();
            foreach (var item in SoftwareSingleton.Software.CustomObjects)
            {
                if (item.AuditTrail)
                {
                    foreach (Type boType in SoftwareSingleton.assembly.GetTypes())
                    {
                        // Spaces are stripped from the business object name before matching, so
                        // "Sales Order" matches a class named SalesOrder; the first match wins.
                        if (boType.IsClass && boType.Name == item.BOName.Replace(" ", ""))
                        {
                            e.AuditTrailSettings.AddType(boType);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same kind of provider that RunSoftware passes to Setup, over the
        /// application's current connection.
        /// </summary>
        static void application_CreateCustomObjectSpaceProvider(object sender, CreateCustomObjectSpaceProviderEventArgs e)
        {
            e.ObjectSpaceProvider = new ObjectSpaceProviderSimple(new TigerConnectionDataProvider(application.Connection));
        }
    }

}
