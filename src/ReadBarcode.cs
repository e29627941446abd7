/*
 * Holds the connection to the barcode reader. ConnectServer starts an asynchronous connect and
 * returns at once, and the outcome shows up only in NConnectState, which a caller polls.
 * ReadNewBarcode sends "LON" and reads one reply line. A failed read or DisConnectServer sets the
 * state to 0 and drops the client.
 */
using System;
using System.Net.Sockets;
namespace HG_p212
{
    public class ReadBarcode
    {
        TcpClient m_client;
        // 0 not connected, 1 connecting, 2 connected.
        public volatile int NConnectState;
        //------
        public void ConnectServer(ref string strErr)
        {
            try
            {
                // Set before the connect starts, so a poller sees 1 until the continuation runs.
                this.NConnectState = 1;
                this.m_client = new TcpClient() { ReceiveTimeout = 3000 };
                // The continuation writes 0 or 2 from another thread, and volatile makes the write
                // visible to the poller. Settings are read here synchronously, so a missing key or
                // bad port lands in the catch.
                this.m_client.ConnectAsync(CommunicationModel.Setting("ReaderIP"), int.Parse(CommunicationModel.Setting("ReaderPort")))
                    .ContinueWith(task => this.NConnectState = task.IsFaulted ? 0 : 2);
            }
            catch (Exception e)
            {
                // Only synchronous failures reach this; an asynchronous refusal shows up only as
                // state 0.
                strErr = "ConnectServer->EX," + e.Message;
                this.NConnectState = 0;
            }
        }
        //------
        // ERROR is a no-read; a failed exchange closes the connection.
        public bool ReadNewBarcode(ref string strData, ref string strErr)
        {
            try
            {
                // With no client, GetStream throws and the catch reports it.
                strData = CommunicationModel.Ask(this.m_client, "LON");
                // A no-read keeps the connection open.
                strErr = strData == "ERROR" ? "No barcode read" : "";
                return strErr == "";
            }
            catch (Exception e)
            {
                strErr = "ReadNewBarcode->EX," + e.Message;
                // DisConnectServer does not overwrite strErr, so the message above survives.
                this.DisConnectServer(ref strErr);
                return false;
            }
        }
        //------
        public void DisConnectServer(ref string strErr)
        {
            this.NConnectState = 0;
            this.m_client?.Close();
            this.m_client = null;
        }
    }
}
