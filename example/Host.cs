// Stands in for the laser marking program: runs one job, prints what it returns.
using System;
using System.Linq;
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        UserDefined.UserDefined user = new UserDefined.UserDefined();
        string strErr = "", strName = "", strVersion = "", strEditer = "";
        // Jobs that take an object[] get every argument after the job name, as strings.
        object[] values = args.Skip(1).ToArray();
        int iResult = 0;
        object result = null, output = "";
        string[] data = null;
        // args[0] must be present; an unknown job only prints an empty output and strErr.
        switch (args[0])
        {
            case "info":
                UserDefined.UserDefined.GetInfo(ref strName, ref strVersion, ref strEditer);
                output = strName + " " + strVersion + " " + strEditer + " " + user.GetVision();
                break;
            // data stays null when nothing was read, so only the return code is printed.
            case "barcode": output = user.GetBarcodeData(0, ref data, ref strErr) + " " + (data == null ? "" : data[0]); break;
            case "mark": output = user.UpdataMarkData(args[1]); break;
            case "check": output = user.CheckDataForLaserRun(values, ref result, ref strErr) + " " + result; break;
            case "upload": output = user.UpdataRunData(values, ref iResult, ref strErr, true) + " " + iResult; break;
            case "csv": output = user.SaveCSV(values, ref iResult, ref strErr, false) + " " + iResult; break;
            case "solo":
                // solo needs nineteen positional arguments after the job name; args[1] must parse
                // as an int.
                output = user.UpDataRunData(int.Parse(args[1]), args[2], args[3], args[4], args[5], args[6],
                    args[7], args[8], args[9], args[10], args[11], args[12], args[13], args[14], args[15],
                    args[16], args[17], args[18], args[19], ref strErr);
                break;
            case "width": user.RunExtendCmd(values, ref strErr); break;
            case "form": user.ShowUserDefiendForm(int.Parse(args[1]), int.Parse(args[2])); break;
        }
        Console.WriteLine(output + "\nstrErr: " + strErr);
        // Closs runs after every job, including jobs that print nothing.
        user.Closs();
    }
}
