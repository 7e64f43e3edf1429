/*
 * End-to-end tests that run the client's entry point against SQLite sample databases built with
 * the sqlite3 tool. A timer answers modal dialogs and logs every other window it closes as its
 * title plus the count of open forms. Assertions then check the logged sequence, the audit trail
 * settings, and the database and configuration files the program leaves behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using DevExpress.Persistent.AuditTrail;
using DevExpress.XtraEditors;
using QuabeRa.Builder.Client;
using Xunit;

public class ProgramTests
{
    string program = Application.StartupPath + "/";
    List<string> shown = new List<string>();

    static string Sqlite(string path, params string[] commands)
    {
        // Passes the database path and then each command in double quotes, so Sqlite(p, "A", "B")
        // runs sqlite3 with arguments p "A" "B"; reading stdout to the end waits for the tool to
        // finish.
        return Process.Start(new ProcessStartInfo("sqlite3", string.Format("{0} \"{1}\"", path, string.Join("\" \"", commands))) { RedirectStandardOutput = true, UseShellExecute = false }).StandardOutput.ReadToEnd();
    }

    static string Sample(string path, string sql)
    {
        // Loads the sample script, then applies the extra SQL, and returns the path so calls can
        // be chained.
        Sqlite(path, ".read ../../../../stubs/sample.sql", sql);
        return path;
    }

    static void Configure(string path, bool restore)
    {
        // LocalDatabase is true exactly when no path is given; RepairDatabase is always requested.
        NetworkConfiguration.SaveLocalConfigFile(new NetworkConfiguration { LocalDatabase = path == null, DatabaseLocation = path, RestoreDatabase = restore, RepairDatabase = true });
    }

    static Control Find(Form form, int index)
    {
        // Controls sit inside the form's first container in creation order: in the Log On form
        // index 1 is the user name, 3 the password and 4 the Log On button; in frmTrial 1 is the
        // serial, 2 Activate and 3 Continue trial.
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
            // The list is copied first because closing a form changes Application.OpenForms during
            // the loop. Modal XtraForms go to the answer callback for at most 49 ticks in total.
            // Any other form without a background image is logged and closed, while the splash
            // screen, which has an image, is left open.
            foreach (Form form in new ArrayList(Application.OpenForms))
                if (form is XtraForm && form.Modal && answer != null && ++ticks < 50)
                    answer(form);
                else if (form.BackgroundImage == null)
                {
                    shown.Add(string.Format("{0} ({1} open)", form.Text, Application.OpenForms.Count));
                    form.Close();
                }
        };
        // Blocks until the program's message loop ends; the WinForms timer ticks on that same
        // thread.
        typeof(QuabeRaBuilderClient).Assembly.EntryPoint.Invoke(null, new object[] { args });
        timer.Dispose();
    }

    [Fact]
    public void OpensNamedDatabaseBehindTrialLogonAndSplashAndAuditsTheFlaggedClass()
    {
        // Security = 1 makes the second run show the Log On dialog.
        string path = Sample(Path.GetTempFileName(), "UPDATE Software SET Security = 1");
        // While audit settings are customized, this records the background image size of every
        // open form, which at that point is expected to be the splash screen alone.
        CustomizeAuditSettingsEventHandler probe = delegate
        {
            foreach (Form form in Application.OpenForms)
                shown.Add(form.BackgroundImage.Size.ToString());
        };
        AuditTrailService.Instance.CustomizeAuditTrailSettings += probe;
        Run(form => form.Close(), path);
        Run(form =>
        {
            if (form.Text == "Log On")
            {
                Find(form, 1).Text = "Admin";
                // With two entries already logged the password is "wrong"; otherwise it is empty,
                // which matches the empty password CheckRoles gives Admin.
                Find(form, 3).Text = shown.Count == 2 ? "wrong" : "";
                Click(form, 4);
            }
            else
                Click(form, 3);
        }, path);
        AuditTrailService.Instance.CustomizeAuditTrailSettings -= probe;
        // Exactly one audited type is expected: the generated SalesOrder, whose Total property
        // must be Decimal.
        Type order = Assert.Single(AuditTrailService.Instance.Settings);
        Assert.Equal("SalesOrder Decimal", order.Name + " " + order.GetProperty("Total").PropertyType.Name);
        Assert.Equal("3\n", Sqlite(path, "SELECT TrialPeriodDays FROM Software"));
        // A database with no Software row is expected to end in the Error message box.
        Run(null, Sample(Path.GetTempFileName(), "DELETE FROM Software"));
        Assert.Equal(new string[] { "Trial Version (1 open)", "{Width=160, Height=60}", "Log On (1 open)", "Sample Orders (1 open)", "Error (1 open)" }, shown);
    }

    [Fact]
    public void NormalStartActivatesInstallsRepairsUpdatesAndRestoresTheDatabase()
    {
        string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/TSbuilder/TSbuilder_0/ZenbeVo.TSB";
        // TrialPeriodDays = 0 disables "Continue trial". Filling and then dropping a table of
        // about 999999 bytes leaves free pages, so packing later shrinks the file below that size.
        Sample(program + "Client.TSB", "UPDATE Software SET TrialPeriodDays = 0; ALTER TABLE Singleton ADD DatabaseLocation; UPDATE Singleton SET DatabaseLocation = '" + path + "'; CREATE TABLE Bulk AS SELECT zeroblob(999999); DROP TABLE Bulk");
        Configure(null, false);
        Run(form =>
        {
            // The first answered dialog gets a wrong serial; later ones get the serial stored in
            // the installed database.
            Find(form, 1).Text = shown.Count == 1 ? "wrong" : Sqlite(path, "SELECT TrialActivationSerial FROM Software").Trim();
            Click(form, Find(form, 3).Enabled ? 3 : 2);
        });
        Assert.Equal(path, NetworkConfiguration.GetLocalConfigFile().DatabaseLocation);
        File.Copy(path, program + "Backup.bkp");
        // Prepares an update file with a new title, and renames the BO whose AuditTrail is 0 to
        // Invoice while altering its Oid, so that it no longer matches the installed BO.
        Sample(program + "ZenbeVo.TSB", "UPDATE Software SET SoftwareTitle = 'Update'; UPDATE BO SET BOName = 'Invoice', Oid = replace(Oid, 'd04', 'd08') WHERE AuditTrail = 0");
        Configure(path, false);
        Run(null);
        // The repair pass must have packed away the dropped table's space.
        Assert.True(new FileInfo(path).Length < 999999);
        // Expected results: the updated title, both the new Invoice and the kept Sales Order, and
        // a single user.
        Assert.Equal("Update\nInvoice\nSales Order\n1\n", Sqlite(path, "SELECT SoftwareTitle FROM Software", "SELECT BOName FROM BO ORDER BY BOName", "SELECT COUNT(*) FROM SecuritySystemUser"));
        Configure(path, true);
        Run(null);
        // The restore run must have used up both the backup and the update file.
        Assert.False(File.Exists(program + "Backup.bkp") || File.Exists(program + "ZenbeVo.TSB"));
        // No "true" may remain, so every boolean flag in Network.xml is false after the restore.
        Assert.DoesNotContain("true", File.ReadAllText(program + "Network.xml"));
        Directory.Delete(Path.GetDirectoryName(path), true);
        Assert.Equal(new string[] { "Repair Failure (1 open)", "Activation Error (1 open)", "Sample Orders (1 open)", "Sample Orders (1 open)", "Sample Orders (1 open)" }, shown);
    }
}
