using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimeStampClient.Tests
{
    /// <summary>
    /// The form as Program creates it, shown, with its controls found by name and the message
    /// loop pumped while a job runs. A message box that a job opens is closed and its owner goes on.
    /// </summary>
    public sealed class FormDriver : IDisposable
    {
        public const string KeyPath = "Software\\Example Software\\TSA Verifier";

        public readonly TimeStampClient Form;
        private readonly System.Windows.Forms.Timer _closer = new System.Windows.Forms.Timer { Interval = 200 };
        public int MessageBoxesClosed;
        /// <summary>What is done with a dialog that a job opens; by default it is closed.</summary>
        public Action<Form> OnDialog = f => f.Close();

        public FormDriver()
        {
            Form = new TimeStampClient();
            Form.Show();
            _closer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList())
                {
                    MessageBoxesClosed++;
                    OnDialog(box);
                }
            };
            _closer.Start();
            Pump(() => false, 200);
        }

        public static void ClearSettings()
        {
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
        }

        public T Find<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public string Text(string name)
        {
            return Find<Control>(name).Text;
        }

        public void Click(string name)
        {
            Find<Button>(name).PerformClick();
        }

        /// <summary>Pumps messages until the condition holds; false after the timeout.</summary>
        public bool Pump(Func<bool> until, int timeoutMs = 60000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                Application.DoEvents();
                if (until())
                    return true;
                Thread.Sleep(10);
            }
            return until();
        }

        /// <summary>Clicks Run a Test and waits until the run has ended.</summary>
        public string RunTest()
        {
            Click("buttonRunTheTest");
            Assert.True(Pump(() => Find<Button>("buttonRunTheTest").Enabled), "the run did not end");
            return Text("labelInfo");
        }

        public void Dispose()
        {
            _closer.Dispose();
            if (!Form.IsDisposed)
                Form.Close();
            Form.Dispose();
            Application.DoEvents();
        }
    }
}
