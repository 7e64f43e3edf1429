using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Persistent.AuditTrail;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using QuabeRa.Builder.Client;
using QuabeRa.Builder.Client.UI.Forms;
using QuabeRa.Builder.Core.BusinessObjects;
using QuabeRa.Providers;
using Xunit;

public class ProgramTests : IDisposable
{
    string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    string main;
    List<string> messages = new List<string>();

    public ProgramTests()
    {
        Directory.CreateDirectory(folder);
        VistaDBProvider.Register();
    }

    public void Dispose()
    {
        foreach (string name in new string[] { "Network.xml", "Client.xml", "Backup.bkp", "Client.TSB", "ZenbeVo.TSB" })
            File.Delete(Path.Combine(Application.StartupPath, name));
    }

    string Sample(string name)
    {
        string path = Path.Combine(folder, name);
        Process sqlite = Process.Start(new ProcessStartInfo("sqlite3", path) { RedirectStandardInput = true, UseShellExecute = false });
        sqlite.StandardInput.Write(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/sample.sql")));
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

    void Configure(NetworkConfiguration network)
    {
        NetworkConfiguration.SaveLocalConfigFile(network);
    }

    void Run(Action<Form> answer, params string[] args)
    {
        Timer timer = new Timer { Interval = 300 };
        timer.Tick += delegate
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                    messages.Add((string)text.GetValue(form));
                else if (form.Controls.Count > 0 && form.Controls[0] is ListBox)
                    main = form.Text;
                else if (answer != null)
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
    public void OpensNamedDatabaseWithCompiledClassesAndAuditedFlaggedClass()
    {
        string path = Sample("sample.tsb");
        Run(ContinueTrial, path);
        Assert.Equal("Sample Orders", main);
        Assert.Contains("You have 2 more use(s) before your trial ends", messages);
        Assert.Equal(3, Open(path).TrialPeriodDays);
        Type order = SoftwareSingleton.assembly.GetType("SalesOrder");
        Assert.NotNull(order.GetProperty("OrderDate"));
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
}
