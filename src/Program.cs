/*
 * Enables TLS for HTTPS time stamp servers, then runs the main form on an STA thread and shows any
 * exception that escapes it in a message box.
 */
using System;
using System.Net;
using System.Windows.Forms;

namespace TimeStampClient
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The OR keeps the protocols already enabled, and a failure to set them is ignored so
            // the form still starts.
            try
            {
                // Enable TLS 1.1 and 1.2 for HTTPS TSAs
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11;
            }
            catch
            {
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new TimeStampClient());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
