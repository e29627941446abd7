/*
 * Serves as the entry point a host program calls: it owns one communication-model object and one
 * barcode reader, opens forms, reads barcodes, looks up a WIP value by serial number and forwards
 * run data for upload or CSV saving. Both objects are created in the constructor and shared by the
 * methods below. Closs disconnects both, and GetBarcodeData re-creates the reader if it has become
 * null. Several methods report failure through a ref error string plus an int or bool result.
 */
using System;
using System.Windows.Forms;
namespace UserDefined
{
    public class UserDefined
    {
        /// <summary>
        /// Used for WIP lookups, uploads, CSV saving and the parameter form; none of those methods
        /// checks it for null, and nothing here replaces it after construction.
        /// </summary>
        HG_p212.CommunicationModel m_CM;
        HG_p212.ReadBarcode m_read;
        public UserDefined()
        {        
            // Both objects are only constructed here; the reader's connection is opened later, on
            // demand, by GetBarcodeData.
            this.m_CM = new HG_p212.CommunicationModel();
            this.m_read = new HG_p212.ReadBarcode();
        }
        //--------------------------------------------------
        public void Closs()
        {
            // The error text is cleared before each disconnect so a message from the first call is
            // not mistaken for the second's; both messages are then discarded.
            string strErr = "";
            if (this.m_CM != null)
            {
                strErr = "";
                this.m_CM.DisConnectServer(ref strErr);
            }

            if (this.m_read != null)
            {
                strErr = "";
                this.m_read.DisConnectServer(ref strErr);
            }

        }
        //--------------------------------------------------
        public string GetVision()
        {
            // Per the inline note, this is the program version and the interface version joined by
            // an underscore.
            return "01_04";//程序版本_接口版本
        }
        //--------------------------------------------------
        public static void GetInfo(ref string Name, ref string Version, ref string Editer)
        {
            Name = "UserDefined";
            Version = "20191004";
            Editer = "Jdoe";
        }
        //--------------------------------------------------
        public void ShowUserDefiendForm()
        {
            // A fresh controller is built on every call, so nothing carries over between debug
            // sessions.
            ControlPLC.Controller Form_Controller = new ControlPLC.Controller();
            Form_Controller.FormDebug();
        }
        //--------------------------------------------------
        public void ShowUserDefiendForm(int FormParam,int FormType)
        {
            // Only the pairs (1,1) and (1,3) open a form; (2,2) reaches an empty block and any
            // other pair does nothing.
            if (FormParam == 1)
            {
                if (FormType == 1)
                {
                    ControlPLC.Controller Form_Controller = new ControlPLC.Controller();
                    Form_Controller.FormDebug();
                }
                if (FormType == 3)
                {
                    // The form receives the same shared instances, so it works on the connections
                    // the other methods use; ShowDialog blocks until the form closes, and Dispose
                    // is then called.
                    HG_p212.FormParam Form_Param = new HG_p212.FormParam();
                    Form_Param.CM = this.m_CM;
                    Form_Param.BarRead = this.m_read;
                    Form_Param.ShowDialog();
                    Form_Param.Dispose();
                }
            }

            if (FormParam == 2)
            {
                if (FormType == 2)
                {
                }
            }
        }
        //--------------------------------------------------
        public int GetBarcodeData(int Param, ref string[] Data, ref string strErr)
        {
            strErr = "";
            Data = null;
            int iRtn = 0;
            if (this.m_read == null)
            {
                this.m_read = new HG_p212.ReadBarcode();
            }
            // A state of 2 counts as connected; a connect call is made only from state 0, and any
            // other state is just waited on.
            if (this.m_read.NConnectState != 2)
            {
                if (this.m_read.NConnectState == 0)
                {
                    this.m_read.ConnectServer(ref strErr);
                }
                //--------------------------------------------------
                int t = 0;
                // Polls every 5 ms and gives up once t exceeds 200, that is after 201 sleeps, or
                // about one second plus scheduling delay.
                while (true)
                {
                    System.Threading.Thread.Sleep(5);
                    if (this.m_read.NConnectState == 2)
                    {
                        break;
                    }
                    t++;
                    if (t > 200)
                    {
                        break;
                    }
                }
                //--------------------------------------------------
                if (t > 200 || this.m_read.NConnectState != 2)
                {
                    strErr = "Connect Out Time";
                    return -1;
                }
                //--------------------------------------------------
            }
            //----------------------------------------------------------
            string strData = "";
            // On success Data becomes a one-element array and the result is 1; otherwise Data
            // stays null, the result is 0 and strErr holds the reader's message.
            bool bData = this.m_read.ReadNewBarcode(ref strData, ref strErr);
            if (bData == true)
            {
                Data = new string[] { strData };
                iRtn = 1;
            }
            return iRtn;
        }
        //--------------------------------------------------
        public int UpdataMarkData(int AimDataCount,ref string[] Data, ref string strErr)
        {
            // Clears both outputs and returns 0 without doing anything else.
            strErr = "";
            Data = null;
            return 0;
        }
        public string UpdataMarkData(string SN, string ID = "AUTOMATION-LOAD")
        {
            string strMsg = "";
            // strMsg carries the server's message back; on an empty WIP it is shown to the
            // operator instead of being returned.
            string WIP = m_CM.GetRFAWIP(SN, ID, ref strMsg);
            if(WIP == "")
            {
                MessageBox.Show(strMsg);
            }
            return WIP;
        }
        //--------------------------------------------------
        public void RunExtendCmd(object[] ParamList, ref string strErr)
        {
            strErr = "";
            ControlPLC.Controller Form_Controller = new ControlPLC.Controller();
            // ParamList[0] must be a string; an empty list or another type throws here, and
            // nothing in this method catches it.
            if (Form_Controller.AdjustWidth((string)(ParamList[0])) == false)
            {
                strErr = "AdjustWidth NG";
            }
        }
        //--------------------------------------------------
        public bool CheckDataForLaserRun(object[] CheckDataList, ref object CheckResult, ref string strErr)
        {
            strErr = "";
            // Uses "AE-8" as the ID, not the default used by UpdataMarkData. This call sits before
            // the try, so its exceptions reach the caller rather than the catch below.
            string WIP = m_CM.GetRFAWIP((string)(CheckDataList[0]),"AE-8", ref strErr);
            try
            {
                // An empty result means the tracking server gave no WIP; the method still
                // returns true and reports -1 through CheckResult, so callers must check
                // CheckResult as well as the return value.
                if (WIP == "")
                {
                    MessageBox.Show(strErr);
                    CheckResult = -1;
                }
                else
                {
                    CheckResult = WIP;
                }
                return true;
            }
            catch (Exception e)
            {
                strErr = "CheckDataForLaserRun->EX," + e.ToString();
                CheckResult = -1;
                return false;
            }
        }
        //--------------------------------------------------
        public bool UpdataRunData(object[] RunData, ref int UpdataResult, ref string strErr, bool IsPDCA)
        {
            try
            {
                // The upload's own result and error text pass straight through; only an exception
                // is turned into false, with the exception text in strErr.
                return m_CM.UpdataToPDCA(RunData, ref UpdataResult, ref strErr, IsPDCA);
            }
            catch (Exception e)
            {
                strErr = "UpdataRunData->EX," + e.ToString();
                return false;
            }
        }
        //--------------------------------------------------
        public bool SaveCSV(object[] RunData, ref int UpdataResult, ref string strErr, bool IsPDCA)
        {
            try
            {
                // Returns true whenever saveCSV does not throw, whatever it writes into
                // UpdataResult or strErr; IsPDCA is not passed on.
                m_CM.saveCSV(RunData, ref UpdataResult, ref strErr);
                return true;
            }
            catch (Exception e)
            {
                strErr = "UpdataRunData->EX," + e.ToString();
                return false;
            }
        }
        //--------------------------------------------------
        public bool UpDataRunData(int index, string BarcodeData, string ae_vendor,
        string cycle_time, string power, string frequency, string cutting_speed,
        string number_of_cuts, string cut_edge_gap_y, string cut_edge_angle,
        string fiducial_y_afterhb, string fiducial_x_afterhb, string fiducial_cc_afterhb,
        string MACHINE_ID, string Operator_ID, string Mode, string TestSeriesID,
        string Priority, string submit, ref string strErr)
        {
            // Forwards every field in the same order; with no try here, exceptions from the upload
            // reach the caller.
            return m_CM.SoloUpdataToPDCA(index, BarcodeData, ae_vendor,
             cycle_time, power, frequency, cutting_speed,
             number_of_cuts, cut_edge_gap_y, cut_edge_angle,
             fiducial_y_afterhb, fiducial_x_afterhb, fiducial_cc_afterhb,
             MACHINE_ID, Operator_ID, Mode, TestSeriesID,
             Priority, submit, ref strErr);
        }
    }
}
