/*
 * Shows every appSettings entry of the assembly's configuration in an editable grid and writes the
 * edits back. The configuration object is loaded once when the form is built and is used both to
 * fill the grid and to save. After saving, the CM and BarRead connections are dropped so both
 * reconnect with the new values; both fields must be assigned before Save runs.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
namespace HG_p212
{
    public class FormParam : Form
    {
        public CommunicationModel CM;
        public ReadBarcode BarRead;
        Configuration m_config = CommunicationModel.Config();
        /// <summary>
        /// No new-row placeholder, so every row Save visits has a key.
        /// </summary>
        DataGridView m_grid = new DataGridView() { Dock = DockStyle.Fill, AllowUserToAddRows = false };
        public FormParam()
        {
            this.Text = "Parameters";
            this.m_grid.Columns.Add("Key", "Key");
            this.m_grid.Columns.Add("Value", "Value");
            // Keys can't be edited, so each row keeps naming an existing setting.
            this.m_grid.Columns[0].ReadOnly = true;
            foreach (KeyValueConfigurationElement item in this.m_config.AppSettings.Settings)
            {
                this.m_grid.Rows.Add(item.Key, item.Value);
            }
            Button btnSave = new Button() { Text = "Save", Dock = DockStyle.Bottom };
            btnSave.Click += this.Save;
            this.Controls.Add(this.m_grid);
            // The grid is added first and the button second, so they are Controls[0] and
            // Controls[1].
            this.Controls.Add(btnSave);
        }
        //------
        // CM and BarRead reconnect with the saved values at their next use.
        void Save(object sender, EventArgs e)
        {
            foreach (DataGridViewRow row in this.m_grid.Rows)
            {
                // Convert.ToString turns an emptied cell (null) into "".
                this.m_config.AppSettings.Settings[(string)row.Cells[0].Value].Value = Convert.ToString(row.Cells[1].Value);
            }
            this.m_config.Save();
            string strErr = "";
            this.CM.DisConnectServer(ref strErr);
            this.BarRead.DisConnectServer(ref strErr);
            this.Close();
        }
    }
}
