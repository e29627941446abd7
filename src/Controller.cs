/*
 * Writes a width value to a PLC and offers a small dialog to do it by hand. AdjustWidth opens a
 * new connection for each call from the PLCIP and PLCPort settings, sends "WR <WidthAddr> <width>"
 * and succeeds only when the reply is exactly "OK". FormDebug's button calls AdjustWidth and shows
 * the outcome.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
namespace ControlPLC
{
    public class Controller
    {
        public bool AdjustWidth(string strWidth)
        {
            try
            {
                // The using block closes the connection after the single exchange, also when it
                // throws.
                using (TcpClient client = HG_p212.CommunicationModel.Connect("PLCIP", "PLCPort"))
                {
                    string strAddr = HG_p212.CommunicationModel.Setting("WidthAddr");
                    // The text is sent unchecked, so with an address DM100, "12.5" gives "WR DM100
                    // 12.5". Any reply other than "OK" gives false.
                    return HG_p212.CommunicationModel.Ask(client, "WR " + strAddr + " " + strWidth) == "OK";
                }
            }
            catch (Exception)
            {
                // Every failure, including missing settings and timeouts, becomes false with no
                // message.
                return false;
            }
        }
        //------
        public void FormDebug()
        {
            Form form = new Form() { Text = "PLC Debug" };
            TextBox txtWidth = new TextBox() { Left = 10, Top = 10 };
            Button btnAdjust = new Button() { Text = "Adjust Width", Left = 120, Top = 9, Width = 100 };
            Label lblState = new Label() { Left = 230, Top = 14 };
            // Runs on the UI thread, so the dialog is unresponsive for up to the receive timeout.
            btnAdjust.Click += delegate
            {
                lblState.Text = this.AdjustWidth(txtWidth.Text) ? "OK" : "NG";
            };
            // The order fixes the indexes: text box 0, button 1, label 2.
            form.Controls.AddRange(new Control[] { txtWidth, btnAdjust, lblState });
            form.ShowDialog();
            // A form shown with ShowDialog is not disposed when closed, so it is disposed here.
            form.Dispose();
        }
    }
}
