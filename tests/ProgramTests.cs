using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using QuabeRa.Builder.Client;
using QuabeRa.Builder.Core.BusinessObjects;
using QuabeRa.Providers;
using Xunit;

public class ProgramTests : IDisposable
{
    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    string main;
    int openWithMain;
    List<string> messages = new List<string>();

    public ProgramTests()
    {
        Directory.CreateDirectory(folder);
        VistaDBProvider.Register();
    }

    public void Dispose()
    {
        foreach (string name in new string[] { "Network.xml", "Client.xml", "Backup.bkp", "Client.TSB", "ZenbeVo.TSB" })
            File.Delete(Program(name));
    }

    static string Program(string name)
    {
        return Path.Combine(Application.StartupPath, name);
    }

    string Sample(string name)
    {
        string path = Path.Combine(folder, name);
        Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", path) { RedirectStandardInput = true, UseShellExecute = false });
        sqlite.StandardInput.Write(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "/../../../../stubs/sample.sql"));
        sqlite.StandardInput.Close();
        sqlite.WaitForExit();
        return path;
    }

    static Software Open(string path)
    {
        Session session = new Session(new ReflectionDictionary());
        session.Connection = QuabeRa.Builder.Core.Factory.Connection.GetVistaDBConnection(path);
        return session.FindObject<Software>(null);
    }

    static void Click(Form form, string text)
    {
        foreach (Control control in form.Controls[0].Controls)
            if (control.Text == text)
                ((Button)control).PerformClick();
    }

    static void Configure(string path)
    {
        NetworkConfiguration.SaveLocalConfigFile(new NetworkConfiguration { LocalDatabase = false, DatabaseLocation = path, RepairDatabase = path.EndsWith("repair.tsb") });
    }

    void Run(Action<Form> answer, params string[] args)
    {
        int ticks = 0;
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                    messages.Add((string)text.GetValue(form));
                else if (form.Controls[0] is ListBox)
                {
                    main = form.Text;
                    openWithMain = Application.OpenForms.Count;
                }
                else if (answer != null && ++ticks < 50)
                {
                    answer(form);
                    continue;
                }
                form.Close();
            }
        };
        timer.Start();
        typeof(QuabeRaBuilderClient).Assembly.GetType("QuabeRa.Builder.Client.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
        timer.Stop();
    }

    static void ContinueTrial(Form form)
    {
        Click(form, "Continue trial");
    }

    [Fact]
    public void OpensNamedDatabaseWithCompiledClassesAndAuditsTheFlaggedOne()
    {
        string path = Sample("sample.tsb");
        Run(ContinueTrial, path);
        Assert.Equal("Sample Orders", main);
        Assert.Contains("You have 2 more use(s) before your trial ends", messages);
        Assert.Equal(3, Open(path).TrialPeriodDays);
        Type order = SoftwareSingleton.assembly.GetType("SalesOrder");
        Assert.Equal(typeof(decimal), order.GetProperty("Total").PropertyType);
        Assert.Equal(new Type[] { order }, AuditTrailService.Instance.Settings.ToArray());
    }

    [Fact]
    public void DatabaseWithoutSoftwareShowsTheException()
    {
        string path = Path.Combine(folder, "empty.tsb");
        File.WriteAllBytes(path, new byte[0]);
        Run(null, path);
        Assert.Single(messages);
        Assert.Null(main);
    }

    [Fact]
    public void FirstRunInstallsClientTsbAtTheLocalDatabase()
    {
        File.Copy(Sample("client.tsb"), Program("Client.TSB"));
        File.WriteAllText(Program("Client.xml"), "<ClientConfiguration><SoftwareID>4711</SoftwareID></ClientConfiguration>");
        string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/TSbuilder/TSbuilder_4711";
        Run(ContinueTrial);
        Assert.Equal(2, Open(path + "/ZenbeVo.TSB").TrialPeriodDays);
        Assert.False(File.Exists(Program("Client.TSB")) || File.Exists(Program("ZenbeVo.TSB")));
        Directory.Delete(path, true);
    }

    [Fact]
    public void BundledDatabaseUpdatesSoftwareThatIsNotCustomizable()
    {
        string path = Sample("installed.tsb");
        Software software = Open(path);
        software.Customizable = true;
        software.SoftwareAddOn = true;
        software.Save();
        Singleton singleton = Singleton.GetInstance(software.Session);
        singleton.DatabaseLocation = Path.Combine(folder, "moved.tsb");
        singleton.Save();
        Software bundle = Open(Sample("bundle.tsb"));
        bundle.SoftwareTitle = "Sample Orders 2";
        bundle.Save();
        bundle.Session.Delete(bundle.CustomObjects[1]);
        bundle.Session.Save(new BO { Software = bundle, BOName = "Invoice" });
        File.Copy(Path.Combine(folder, "bundle.tsb"), Program("ZenbeVo.TSB"));
        Configure(path);
        Run(null);
        Assert.Equal(singleton.DatabaseLocation, NetworkConfiguration.GetLocalConfigFile().DatabaseLocation);
        Assert.Equal("", Singleton.GetInstance(Open(path).Session).DatabaseLocation);
        Assert.Equal("Sample Orders", Open(path).SoftwareTitle);
        software.Customizable = false;
        software.Save();
        Configure(path);
        Run(null);
        software = Open(path);
        Assert.Equal("Sample Orders 2", software.SoftwareTitle);
        Assert.Equal(new string[] { "Sales Order", "Invoice" }, software.CustomObjects.ConvertAll(b => b.BOName));
        Assert.False(File.Exists(Program("ZenbeVo.TSB")));
    }

    [Fact]
    public void RestoreReplacesTheDatabaseAndClearsBothFlags()
    {
        string path = Sample("installed.tsb");
        Software backup = Open(Sample("backup.tsb"));
        backup.SoftwareTitle = "Restored";
        backup.Save();
        File.Copy(Path.Combine(folder, "backup.tsb"), Program("Backup.bkp"));
        NetworkConfiguration.SaveLocalConfigFile(new NetworkConfiguration { LocalDatabase = false, DatabaseLocation = path, RestoreDatabase = true, RepairDatabase = true });
        Run(ContinueTrial);
        Assert.Equal("Restored", main);
        Assert.False(File.Exists(Program("Backup.bkp")));
        Assert.False(NetworkConfiguration.GetLocalConfigFile().RestoreDatabase || NetworkConfiguration.GetLocalConfigFile().RepairDatabase);
    }

    [Fact]
    public void RepairPacksTheDatabaseOrSaysItFailed()
    {
        string path = Sample("repair.tsb");
        Software software = Open(path);
        for (int i = 0; i < 50; i++)
            software.Session.Save(new BOProperty { PropertyName = new string('x', 9000) });
        foreach (BOProperty property in software.Session.GetObjects(typeof(BOProperty), null))
            software.Session.Delete(property);
        long size = new FileInfo(path).Length;
        Configure(path);
        Run(ContinueTrial);
        Assert.True(new FileInfo(path).Length < size);
        Assert.Equal("Sample Orders", main);
        Assert.False(NetworkConfiguration.GetLocalConfigFile().RepairDatabase);
        File.WriteAllText(path, "not a database");
        Configure(path);
        Run(null);
        Assert.Contains("Database repair failed.  Please make sure everyone is logged off before trying again.", messages);
        Assert.False(NetworkConfiguration.GetLocalConfigFile().RepairDatabase);
    }

    [Fact]
    public void TrialActivatesOnlyWithTheRightSerial()
    {
        string path = Sample("trial.tsb");
        Software software = Open(path);
        software.TrialPeriodDays = 0;
        software.Save();
        Configure(path);
        bool enabled = true;
        Run(form =>
        {
            enabled = form.Controls[0].Controls[3].Enabled;
            Click(form, "Exit");
        });
        Assert.False(enabled);
        Assert.Null(main);
        int tries = 0;
        Run(form =>
        {
            form.Controls[0].Controls[1].Text = tries++ == 0 ? "wrong" : software.TrialActivationSerial;
            Click(form, "Activate");
        });
        Assert.Contains("Serial did not match.", messages);
        Assert.True(Open(path).SoftwareAddOn);
        Assert.Equal("Sample Orders", main);
    }

    [Fact]
    public void SecurityAsksForALogonAndRefusesAWrongPassword()
    {
        string path = Sample("secure.tsb");
        Software software = Open(path);
        software.Security = true;
        software.SoftwareAddOn = true;
        software.Save();
        for (int run = 0; run < 2; run++)
        {
            int tries = 0;
            Run(form =>
            {
                form.Controls[0].Controls[1].Text = "Admin";
                form.Controls[0].Controls[3].Text = tries++ == 0 ? "wrong" : "";
                Click(form, "Log On");
            }, path);
            Assert.Equal(2, tries);
        }
        Assert.Equal(2, messages.Count);
        Assert.Equal("Sample Orders", main);
        Assert.Single(software.Session.GetObjects(typeof(SecuritySystemUser), null));
    }

    [Fact]
    public void SplashScreenShowsTheImageUntilTheMainWindow()
    {
        string path = Sample("splash.tsb");
        Software software = Open(path);
        MemoryStream image = new MemoryStream();
        new Bitmap(40, 30).Save(image, System.Drawing.Imaging.ImageFormat.Png);
        software.ImageSplashScreen = image.ToArray();
        software.Save();
        bool shown = false;
        CustomizeAuditSettingsEventHandler probe = delegate
        {
            foreach (Form form in Application.OpenForms)
                shown |= form.Visible && form.BackgroundImage != null;
        };
        AuditTrailService.Instance.CustomizeAuditTrailSettings += probe;
        Run(ContinueTrial, path);
        AuditTrailService.Instance.CustomizeAuditTrailSettings -= probe;
        Assert.True(shown);
        Assert.Equal(1, openWithMain);
    }
}
