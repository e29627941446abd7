/*
 * Carries line-based ASCII TCP exchanges to endpoints whose addresses are read from the assembly's
 * appSettings, and appends local CSV records. Query keeps a single client in m_client, opens it on
 * first use, reuses it afterwards and drops it on any failure so the next call reconnects. Each
 * reply is read as a status word before the first comma and the rest after it. GetRFAWIP and
 * UpdataToPDCA go through Query, while the static Connect, Setting and Ask are also used by the
 * PLC controller and the barcode reader.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Sockets;
using System.Text;
namespace HG_p212
{
    // Client of the tracking server: one connection, opened on first use.
    public class CommunicationModel
    {
        /// <summary>
        /// Null until the first Query, and again after DisConnectServer or a failed exchange.
        /// </summary>
        TcpClient m_client;
        //------
        // UserDefined.dll.config, read anew at each connect.
        internal static Configuration Config()
        {
            // Opens the configuration file named after the assembly's own path, not the host
            // executable's.
            return ConfigurationManager.OpenExeConfiguration(typeof(CommunicationModel).Assembly.Location);
        }
        //------
        internal static string Setting(string strKey)
        {
            // A missing key makes the indexer return null and this line throw, so callers must
            // catch.
            return Config().AppSettings.Settings[strKey].Value;
        }
        //------
        internal static TcpClient Connect(string strIPKey, string strPortKey)
        {
            // The constructor connects synchronously; a read that waits more than 3000 ms throws
            // an IOException.
            return new TcpClient(Setting(strIPKey), int.Parse(Setting(strPortKey))) { ReceiveTimeout = 3000 };
        }
        //------
        internal static string Ask(TcpClient client, string strLine)
        {
            // Characters outside ASCII are sent as '?' by Encoding.ASCII.
            byte[] buffer = Encoding.ASCII.GetBytes(strLine + "\r\n");
            client.GetStream().Write(buffer, 0, buffer.Length);
            // ReadLine gives null at end of stream, which is turned into an exception so a closed
            // peer counts as a failure.
            return new StreamReader(client.GetStream()).ReadLine() ?? throw new IOException("Connection closed");
        }
        //------
        // OK gives true and the rest of the reply; else false and the message.
        bool Query(string strLine, ref string strAnswer)
        {
            try
            {
                if (this.m_client == null)
                {
                    this.m_client = Connect("ServerIP", "ServerPort");
                }
                string strReply = Ask(this.m_client, strLine);
                // For "OK,WIP-A1", IndexOf gives 2 and the answer is "WIP-A1". A reply without a
                // comma gives -1, so the answer is the whole reply, and a bare "OK" still returns
                // true.
                strAnswer = strReply.Substring(strReply.IndexOf(',') + 1);
                return strReply.Split(',')[0] == "OK";
            }
            catch (Exception e)
            {
                // Connect refusals, timeouts and missing settings all end here. The message
                // becomes the answer and the client is dropped.
                strAnswer = e.Message;
                this.DisConnectServer(ref strAnswer);
                return false;
            }
        }
        //------
        public void DisConnectServer(ref string strErr)
        {
            this.m_client?.Close();
            this.m_client = null;
        }
        //------
        public string GetRFAWIP(string SN, string ID, ref string strMsg)
        {
            string strAnswer = "";
            // Sends "WIP,<SN>,<ID>". On success the answer is returned and strMsg is cleared; on
            // failure the result is "" and the message goes to strMsg.
            bool bOK = this.Query("WIP," + SN + "," + ID, ref strAnswer);
            strMsg = bOK ? "" : strAnswer;
            return bOK ? strAnswer : "";
        }
        //------
        public bool UpdataToPDCA(object[] RunData, ref int UpdataResult, ref string strErr, bool IsPDCA)
        {
            strErr = "";
            UpdataResult = 0;
            // With IsPDCA false nothing is sent, and the result is true with UpdataResult 0.
            if (IsPDCA == false)
            {
                return true;
            }
            // Fields are joined in array order, e.g. "PDCA,1,SN0001,1,...".
            bool bOK = this.Query("PDCA," + string.Join(",", RunData), ref strErr);
            strErr = bOK ? "" : strErr;
            // 1 on success, -1 on any failure, 0 only when nothing was sent.
            UpdataResult = bOK ? 1 : -1;
            return bOK;
        }
        //------
        public bool SoloUpdataToPDCA(int index, string BarcodeData, string ae_vendor,
        string cycle_time, string power, string frequency, string cutting_speed,
        string number_of_cuts, string cut_edge_gap_y, string cut_edge_angle,
        string fiducial_y_afterhb, string fiducial_x_afterhb, string fiducial_cc_afterhb,
        string MACHINE_ID, string Operator_ID, string Mode, string TestSeriesID,
        string Priority, string submit, ref string strErr)
        {
            int iResult = 0;
            // Packs the 19 arguments in parameter order and always sends. The numeric result is
            // discarded.
            return this.UpdataToPDCA(new object[] { index, BarcodeData, ae_vendor,
             cycle_time, power, frequency, cutting_speed,
             number_of_cuts, cut_edge_gap_y, cut_edge_angle,
             fiducial_y_afterhb, fiducial_x_afterhb, fiducial_cc_afterhb,
             MACHINE_ID, Operator_ID, Mode, TestSeriesID,
             Priority, submit }, ref iResult, ref strErr, true);
        }
        //------
        public void saveCSV(object[] RunData, ref int UpdataResult, ref string strErr)
        {
            try
            {
                DateTime now = DateTime.Now;
                string strPath = Setting("CsvPath");
                // Does nothing when the folder already exists.
                Directory.CreateDirectory(strPath);
                // One file per day, named yyyyMMdd.csv. Each row is the local time, a comma, then
                // the fields, so {"SN0001", 42} ends in ",SN0001,42\r\n".
                File.AppendAllText(Path.Combine(strPath, now.ToString("yyyyMMdd") + ".csv"),
                    now.ToString("yyyy-MM-dd HH:mm:ss,") + string.Join(",", RunData) + "\r\n");
                UpdataResult = 1;
            }
            catch (Exception e)
            {
                strErr = "saveCSV->EX," + e.Message;
                UpdataResult = -1;
            }
        }
    }
}
