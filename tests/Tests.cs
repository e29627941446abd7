/*
 * Runs UserDefined end to end against stub servers from a Python script. The Stubs fixture starts
 * the script once for the test class, waits for its first output line and kills it at the end.
 * Tests that change a setting through SetSetting set it back at their end, and forms are worked by
 * a timer that fires inside their modal loop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Windows.Forms;
using HG_p212;
using Xunit;
// Runs stubs/stubs.py while the tests run.
public class Stubs : IDisposable
{
    /// <summary>
    /// The script path is resolved from the test run's working directory.
    /// </summary>
    Process m_process = Process.Start(new ProcessStartInfo("python3", "../../../../stubs/stubs.py") { UseShellExecute = false, RedirectStandardOutput = true });
    public Stubs()
    {
        // Blocks until the script prints a line, so no test runs before it.
        this.m_process.StandardOutput.ReadLine();
    }
    //------
    public void Dispose()
    {
        this.m_process.Kill();
    }
}
//------
public class Jobs : IClassFixture<Stubs>
{
    /// <summary>
    /// xUnit builds a new Jobs for each test, so these fields start fresh every time.
    /// </summary>
    UserDefined.UserDefined m_user = new UserDefined.UserDefined();
    string m_strErr = "";
    int m_iResult = 0;
    //------
    bool Upload(string strSN, bool IsPDCA)
    {
        // Split gives a string[], which is stored as object[] by array covariance; the first field
        // is the index and the second the serial.
        object[] data = ("1," + strSN + ",1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1,1").Split(',');
        return this.m_user.UpdataRunData(data, ref this.m_iResult, ref this.m_strErr, IsPDCA);
    }
    //------
    static void SetSetting(string strKey, string strValue)
    {
        System.Configuration.Configuration config = CommunicationModel.Config();
        // Writes the same file the code under test reads, and it takes effect at the next connect.
        config.AppSettings.Settings[strKey].Value = strValue;
        config.Save();
    }
    //------
    // A timer works the form that showForm opens.
    static void WorkForm(Action<Form> work, Action showForm)
    {
        // A Windows Forms timer ticks only through a running message loop, so the first tick comes
        // from inside showForm's dialog.
        Timer timer = new Timer();
        timer.Tick += delegate
        {
            timer.Stop();
            // Takes the most recently opened form to be the dialog just shown.
            Form form = Application.OpenForms[Application.OpenForms.Count - 1];
            work(form);
            // Closing the form ends ShowDialog, so showForm returns.
            form.Close();
        };
        timer.Start();
        showForm();
    }
    //------
    [Fact]
    public void BarcodeReadsNoReadReconnectsAndTimesOut()
    {
        string[] data = null;
        // The loop stops at the first result other than 1, and data must then be null.
        while (this.m_user.GetBarcodeData(0, ref data, ref this.m_strErr) == 1)
        {
        }
        Assert.Null(data);
        this.m_user.Closs();
        // After Closs, a new read is expected to return 1 with SN0001.
        Assert.Equal(1, this.m_user.GetBarcodeData(0, ref data, ref this.m_strErr));
        Assert.Equal("SN0001", data[0]);
        this.m_user.Closs();
        // Expects port 1 to refuse, giving -1 and a timeout message; 9004 is set back afterwards.
        SetSetting("ReaderPort", "1");
        Assert.Equal(-1, this.m_user.GetBarcodeData(0, ref data, ref this.m_strErr));
        Assert.Equal("Connect Out Time", this.m_strErr);
        SetSetting("ReaderPort", "9004");
    }
    //------
    [Fact]
    public void TrackingServerJobs()
    {
        Assert.Equal("WIP-A1", this.m_user.UpdataMarkData("SN0001"));
        object result = null;
        Assert.True(this.m_user.CheckDataForLaserRun(new object[] { "SN0002" }, ref result, ref this.m_strErr));
        Assert.Equal("WIP-B2", result);
        Assert.True(this.Upload("SN0001", true));
        Assert.Equal(1, this.m_iResult);
        Assert.False(this.Upload("SN9", true));
        Assert.Equal(-1, this.m_iResult);
        Assert.Equal("SN9 not found", this.m_strErr);
        // With IsPDCA false the call succeeds with result 0 even for an unknown serial, because
        // nothing is sent.
        Assert.True(this.Upload("SN9", false));
        Assert.Equal(0, this.m_iResult);
        Assert.False(this.m_user.UpDataRunData(1, "SN9", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", "1", ref this.m_strErr));
        Assert.Equal("SN9 not found", this.m_strErr);
    }
    //------
    [Fact]
    public void SaveCsvAppendsToTodaysFile()
    {
        Assert.True(this.m_user.SaveCSV(new object[] { "SN0001", 42 }, ref this.m_iResult, ref this.m_strErr, false));
        Assert.EndsWith(",SN0001,42\r\n", File.ReadAllText("Data/" + DateTime.Now.ToString("yyyyMMdd") + ".csv"));
    }
    //------
    [Fact]
    public void WidthFromCommandAndDebugForm()
    {
        // An empty width must be refused with "AdjustWidth NG".
        this.m_user.RunExtendCmd(new object[] { "" }, ref this.m_strErr);
        Assert.Equal("AdjustWidth NG", this.m_strErr);
        this.m_user.RunExtendCmd(new object[] { "12.5" }, ref this.m_strErr);
        // Reads the register back from the PLC stub to check the value written.
        Assert.Equal("12.5", CommunicationModel.Ask(new TcpClient("127.0.0.1", 8501), "RD DM100"));
        WorkForm(delegate (Form form)
        {
            form.Controls[0].Text = "20";
            ((Button)form.Controls[1]).PerformClick();
            Assert.Equal("OK", form.Controls[2].Text);
        }, this.m_user.ShowUserDefiendForm);
        Assert.Equal("20", CommunicationModel.Ask(new TcpClient("127.0.0.1", 8501), "RD DM100"));
    }
    //------
    [Fact]
    public void ParamFormSavesAndReconnectsWithTheNewValue()
    {
        Assert.True(this.Upload("SN0001", true));
        WorkForm(delegate (Form form)
        {
            DataGridView grid = (DataGridView)form.Controls[0];
            // One row per setting; row 1 is ServerPort, as the check below confirms.
            Assert.Equal(8, grid.Rows.Count);
            grid.Rows[1].Cells[1].Value = "1";
            ((Button)form.Controls[1]).PerformClick();
        }, () => this.m_user.ShowUserDefiendForm(1, 3));
        // Port 1 makes the next upload fail, which proves the saved value was used; 9100 is set
        // back afterwards.
        Assert.False(this.Upload("SN0001", true));
        Assert.Equal("1", CommunicationModel.Setting("ServerPort"));
        SetSetting("ServerPort", "9100");
    }
}
