using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using QuabeRa.Builder.Client;
using QuabeRa.Builder.Core.BusinessObjects;
using Xunit;

public class ProgramTests
{
    string folder = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName + "/";
    string program = Application.StartupPath + "/";
    string main;
    List<string> messages = new List<string>();

    string Sample(string name)
    {
        Process.Start("sh", string.Format("-c 'sqlite3 {0}{1} < {2}/../../../../stubs/sample.sql'", folder, name, AppDomain.CurrentDomain.BaseDirectory)).WaitForExit();
        return folder + name;
    }

    static Software Open(string path)
    {
        QuabeRa.Providers.VistaDBProvider.Register();
        Session session = new Session(new ReflectionDictionary());
        session.Connection = QuabeRa.Builder.Core.Factory.Connection.GetVistaDBConnection(path);
        return session.FindObject<Software>(null);
    }

    static void Configure(string path, bool restore)
    {
        NetworkConfiguration.SaveLocalConfigFile(new NetworkConfiguration { LocalDatabase = false, DatabaseLocation = path, RestoreDatabase = restore, RepairDatabase = true });
    }

    static Control Find(Form form, int index)
    {
        return form.Controls[0].Controls[index];
    }

    static void Click(Form form, int index)
    {
        ((Button)Find(form, index)).PerformClick();
    }

    void Run(Action<Form> answer, params string[] args)
    {
        int ticks = 0;
        Timer timer = new Timer { Interval = 300, Enabled = true };
        timer.Tick += delegate
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                    messages.Add((string)text.GetValue(form));
                else if (!form.Modal)
                    main = string.Format("{0} ({1} open)", form.Text, Application.OpenForms.Count);
                else if (answer != null && ++ticks < 50)
                {
                    answer(form);
                    continue;
                }
                form.Close();
            }
        };
        typeof(QuabeRaBuilderClient).Assembly.EntryPoint.Invoke(null, new object[] { args });
        timer.Dispose();
    }

    [Fact]
    public void OpensNamedDatabaseBehindItsSplashAndAuditsTheFlaggedClass()
    {
        string path = Sample("sample.tsb");
        bool splash = false;
        CustomizeAuditSettingsEventHandler probe = delegate
        {
            foreach (Form form in Application.OpenForms)
                splash |= form.Visible && form.BackgroundImage != null;
        };
        AuditTrailService.Instance.CustomizeAuditTrailSettings += probe;
        Run(form => Click(form, 3), path);
        AuditTrailService.Instance.CustomizeAuditTrailSettings -= probe;
        Assert.True(splash);
        Assert.Equal("Sample Orders (1 open)", main);
        Assert.Equal("You have 2 more use(s) before your trial ends", messages[0]);
        Assert.Equal(3, Open(path).TrialPeriodDays);
        Type order = SoftwareSingleton.assembly.GetType("SalesOrder");
        Assert.Equal(typeof(decimal), order.GetProperty("Total").PropertyType);
        Assert.Equal(new Type[] { order }, AuditTrailService.Instance.Settings);
        File.WriteAllText(path, "");
        Run(null, path);
        Assert.Equal(2, messages.Count);
    }

    [Fact]
    public void FirstRunInstallsClientTsbAtTheLocalDatabase()
    {
        File.Delete(program + "Network.xml");
        File.Copy(Sample("client.tsb"), program + "Client.TSB");
        File.WriteAllText(program + "Client.xml", "<ClientConfiguration><SoftwareID>4711</SoftwareID></ClientConfiguration>");
        string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/TSbuilder/TSbuilder_4711";
        Run(form => Click(form, 3));
        Assert.Equal(2, Open(path + "/ZenbeVo.TSB").TrialPeriodDays);
        Assert.False(File.Exists(program + "Client.TSB") || File.Exists(program + "ZenbeVo.TSB"));
        Directory.Delete(path, true);
    }

    [Fact]
    public void BundledDatabaseUpdatesTheInstalledOne()
    {
        string path = Sample("installed.tsb");
        Singleton singleton = Singleton.GetInstance(Open(path).Session);
        singleton.DatabaseLocation = folder;
        singleton.Save();
        Software bundle = Open(Sample("ZenbeVo.TSB"));
        bundle.SoftwareTitle = "Sample Orders 2";
        bundle.Save();
        bundle.Session.Delete(bundle.CustomObjects[1]);
        bundle.Session.Save(new BO { Software = bundle, BOName = "Invoice" });
        File.Move(folder + "ZenbeVo.TSB", program + "ZenbeVo.TSB");
        Configure(path, false);
        Run(null);
        Software software = Open(path);
        Assert.Equal(folder, NetworkConfiguration.GetLocalConfigFile().DatabaseLocation);
        Assert.True(string.IsNullOrEmpty(Singleton.GetInstance(software.Session).DatabaseLocation));
        Assert.Equal("Sample Orders 2", software.SoftwareTitle);
        Assert.Equal(new string[] { "Sales Order", "Invoice" }, software.CustomObjects.ConvertAll(b => b.BOName));
        Assert.False(File.Exists(program + "ZenbeVo.TSB"));
    }

    [Fact]
    public void RestoreReplacesTheDatabaseAndRepairPacksIt()
    {
        string path = Sample("installed.tsb");
        Session session = Open(path).Session;
        BOProperty property = new BOProperty { PropertyName = new string('x', 99999) };
        session.Save(property);
        session.Delete(property);
        long size = new FileInfo(path).Length;
        Configure(path, false);
        Run(form => Click(form, 3));
        Assert.True(new FileInfo(path).Length < size);
        File.Copy(path, program + "Backup.bkp");
        File.WriteAllText(path, "not a database");
        Configure(path, false);
        Run(null);
        Assert.Equal("Database repair failed.  Please make sure everyone is logged off before trying again.", messages[1]);
        Configure(path, true);
        Run(form => Click(form, 3));
        Assert.Equal("Sample Orders (1 open)", main);
        Assert.False(File.Exists(program + "Backup.bkp") || NetworkConfiguration.GetLocalConfigFile().RestoreDatabase || NetworkConfiguration.GetLocalConfigFile().RepairDatabase);
    }

    [Fact]
    public void TrialActivatesOnlyWithTheRightSerial()
    {
        string path = Sample("trial.tsb");
        Software software = Open(path);
        software.TrialPeriodDays = 0;
        software.Save();
        Configure(path, false);
        Run(form => Click(form, Find(form, 3).Enabled ? 3 : 4));
        Assert.Null(main);
        Run(form =>
        {
            Find(form, 1).Text = messages.Count == 0 ? "wrong" : software.TrialActivationSerial;
            Click(form, 2);
        });
        Assert.Equal("Serial did not match.", messages[0]);
        Assert.True(Open(path).SoftwareAddOn);
    }

    [Fact]
    public void SecurityAsksForALogonAndRefusesAWrongPassword()
    {
        Software software = Open(Sample("secure.tsb"));
        software.Security = software.SoftwareAddOn = true;
        software.Save();
        for (int run = 0; run < 2; run++)
            Run(form =>
            {
                Find(form, 1).Text = "Admin";
                Find(form, 3).Text = messages.Count == run ? "wrong" : "";
                Click(form, 4);
            }, folder + "secure.tsb");
        Assert.Equal(2, messages.Count);
        Assert.Equal("Sample Orders (1 open)", main);
        Assert.Single(software.Session.GetObjects(typeof(SecuritySystemUser), null));
    }
}
