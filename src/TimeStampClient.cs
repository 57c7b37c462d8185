/*
 * Implements a window with two tabs. The client sends RFC 3161 time stamp requests to a TSA and
 * reports on the answers; the verifier checks a saved response against an original file. The
 * client reads its inputs from the controls, builds each request, posts it through TsaHttpClient
 * and passes the reply to TsrAnalyzer. Several requests can run on parallel workers, and only a
 * single request gets the revocation check. The verifier runs the same analyzer with revocation
 * on, hashes the document with the token's algorithm and shows one verdict. Both operations share
 * _cts, so only one runs at a time, and settings are loaded at start and saved on closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;

namespace TimeStampClient
{
    public class TimeStampClient : Form
    {
        /// <summary>
        /// Non-null while a test run or a verification is in progress. Both handlers return at once
        /// while it is set, the Cancel button signals it, and each handler's finally disposes and
        /// clears it.
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Owns the clock timer, so Dispose releases it along with the form.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button buttonQuit;
        private Label labelTimeout;
        private NumericUpDown numericUpDownTimeout;
        private Label labelParallel;
        private NumericUpDown numericUpDownParallel;
        private Button buttonCancel;
        private Button buttonCopyReport;
        private Button buttonCopyReport2;
        private ToolStripStatusLabel labelDateTimeNow;
        private ToolStripStatusLabel labelUptime;
        private StatusStrip statusStrip1;
        private System.Windows.Forms.Timer timerClock;
        private GroupBox groupBoxTSASettings;
        private TextBox textBoxTsaUrl;
        private Label labelTSAServerURL;
        private GroupBox groupBoxTSARequest;
        private CheckBox checkBoxSaveTSRespFile;
        private TextBox textBoxSaveTSRespFile;
        private RadioButton radioButtonSendRandomTSR;
        private Button buttonSaveTSRespFile;
        private Button buttonSelectTimeStampFile;
        private RadioButton radioButtonTimeStampFile;
        private TextBox textBoxLoadTSFile;
        private ComboBox comboBoxHashAlgorithm;
        private Label labelTSAHashAlgorithm;
        private CheckBox checkBoxIncludeNonce;
        private CheckBox checkBoxCertReq;
        private TextBox textBoxPolicyOid;
        private CheckBox checkBoxRequiresPolicyOid;
        private TextBox textBoxPassword;
        private Label labelPassword;
        private TextBox textBoxUsername;
        private Label labelUsername;
        private CheckBox checkBoxRequiresAuthentication;
        private Button buttonRunTheTest;
        private GroupBox groupBoxInformation;
        private RichTextBox labelInfo;
        private NumericUpDown numericUpDownRequests;
        private CheckBox checkBoxSendMultipleRequests;
        private Button buttonRestoreDefaults;
        private TabControl tabControl1;
        private TabPage tabPageClient;
        private TabPage tabPageVerifier;
        private Button buttonQuit2;
        private GroupBox groupBoxVerificationResult;
        private RichTextBox labelResultTSA;
        private GroupBox groupBoxVerifierInformation;
        private RichTextBox labelInfoTSA;
        private GroupBox groupBoxVerifierFiles;
        private Label labelTimeStampResponse;
        private TextBox textBoxTimeStampResponse;
        private Label labelOriginalDocument;
        private Button buttonSelectTheTimeStampResponse;
        private Button buttonSelectOriginalDocument;
        private TextBox textBoxOriginalDocument;
        private Button buttonCheckTSAResponse;

        /// <summary>
        /// Outcome of one request. When Error is set, Result may be null, so callers filter on
        /// Error first. Ms times the HTTP exchange only, not the analysis.
        /// </summary>
        private class RequestOutcome
        {
            public AnalysisResult Result;
            public TsaHttpResult Http;
            public double Ms;
            public string Error;
            public byte[] Response;
        }

        /// <summary>
        /// Levels other than Ok, Warn and Error use the normal text color.
        /// </summary>
        private static Color LevelColor(Level l)
        {
            switch (l)
            {
                case Level.Ok: return Color.FromArgb(0x00, 0x80, 0x00);
                case Level.Warn: return Color.FromArgb(0xB0, 0x70, 0x00);
                case Level.Error: return Color.Firebrick;
                default: return SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Moving the caret to the end with an empty selection makes the color and font apply only
        /// to the appended text. The color is reset afterwards so later plain appends are not
        /// tinted.
        /// </summary>
        private static void AppendColored(RichTextBox box, string text, Color color, bool bold = false)
        {
            box.SelectionStart = box.TextLength;
            box.SelectionLength = 0;
            box.SelectionColor = color;
            box.SelectionFont = new Font(box.Font, bold ? FontStyle.Bold : FontStyle.Regular);
            box.AppendText(text);
            box.SelectionColor = box.ForeColor;
        }

        /// <summary>
        /// Sections appear in the order each first occurs, and items of one section are gathered
        /// under its first heading even when other sections come between them. Every marker is
        /// seven characters wide, so names line up in the fixed-width font.
        /// </summary>
        private static void ShowReport(RichTextBox box, IEnumerable<ReportItem> items)
        {
            box.SuspendLayout();
            box.Clear();
            var first = true;
            foreach (var group in items.GroupBy(x => x.Section))
            {
                if (!first) box.AppendText(Environment.NewLine);
                first = false;
                AppendColored(box, group.Key + Environment.NewLine, SystemColors.ControlText, true);
                foreach (var i in group)
                {
                    var marker = i.Level == Level.Ok ? "[ OK ] " :
                                 i.Level == Level.Warn ? "[WARN] " :
                                 i.Level == Level.Error ? "[FAIL] " : "       ";
                    AppendColored(box, marker, LevelColor(i.Level), true);
                    AppendColored(box, i.Name + ": ", SystemColors.ControlText, true);
                    AppendColored(box, i.Value + Environment.NewLine, LevelColor(i.Level));
                }
            }
            // AppendText leaves the view at the end, so the view is scrolled back to the top after
            // filling.
            box.SelectionStart = 0;
            box.ScrollToCaret();
            box.ResumeLayout();
        }

        /// <summary>
        /// Streams the file through the hash chosen by OID, so the file is not loaded into memory
        /// as a whole.
        /// </summary>
        private static byte[] HashFile(string path, string hashOid)
        {
            using (var h = Oids.CreateHash(hashOid))
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return h.ComputeHash(fs);
        }

        /// <summary>
        /// Throws when the combo box text maps to no OID; SendOneAsync reports this as that
        /// request's error.
        /// </summary>
        private string SelectedHashOid()
        {
            var oid = Oids.HashOid(comboBoxHashAlgorithm.Text);
            if (oid == null) throw new Exception("Select a hash algorithm.");
            return oid;
        }

        /// <summary>
        /// Random mode hashes 32 fresh random bytes, so each request carries a different imprint.
        /// File mode hashes the selected file's contents.
        /// </summary>
        private byte[] PrepareImprint(string hashOid)
        {
            if (radioButtonSendRandomTSR.Checked)
                return Oids.Hash(hashOid, Oids.RandomBytes(32));
            return HashFile(textBoxLoadTSFile.Text, hashOid);
        }

        /// <summary>
        /// A policy OID that does not parse throws here, which ValidateConfiguration checks in
        /// advance. The nonce is 8 random bytes read as an unsigned number because of the sign
        /// argument 1.
        /// </summary>
        private TimeStampRequest BuildRequest(byte[] imprint, string hashOid)
        {
            var gen = new TimeStampRequestGenerator();
            gen.SetCertReq(checkBoxCertReq.Checked);
            if (checkBoxRequiresPolicyOid.Checked)
                gen.SetReqPolicy(new DerObjectIdentifier(textBoxPolicyOid.Text.Trim()));
            if (checkBoxIncludeNonce.Checked)
            {
                var nonce = new BigInteger(1, Oids.RandomBytes(8));
                return gen.Generate(hashOid, imprint, nonce);
            }
            return gen.Generate(hashOid, imprint);
        }

        /// <summary>
        /// Cancellation propagates to the caller. Any other exception becomes the outcome's Error,
        /// so one failing request does not stop the other workers.
        /// </summary>
        private async Task<RequestOutcome> SendOneAsync(bool checkRevocation, CancellationToken ct)
        {
            var o = new RequestOutcome();
            var sw = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // This runs on a worker thread, so the controls are read on the UI thread.
                TimeStampRequest request = null;
                string url = null, user = null, password = null;
                var timeout = 0;
                try
                {
                    // Invoke blocks until the UI thread has run the block, so request and the
                    // captured settings are set before the request is encoded. The imprint,
                    // including any file hashing, is computed on the UI thread too.
                    Invoke(new Action(() =>
                    {
                        var hashOid = SelectedHashOid();
                        var imprint = PrepareImprint(hashOid);
                        request = BuildRequest(imprint, hashOid);
                        user = checkBoxRequiresAuthentication.Checked ? textBoxUsername.Text : null;
                        url = textBoxTsaUrl.Text.Trim();
                        password = textBoxPassword.Text;
                        timeout = (int)numericUpDownTimeout.Value;
                    }));
                }
                // Mono wraps what the UI thread threw; the error shown is the original one.
                catch (System.Reflection.TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
                var body = request.GetEncoded();

                o.Http = await TsaHttpClient.PostAsync(url, body, user, password, timeout, ct);
                // Ms is taken before the analysis, so it measures only the HTTP exchange.
                o.Ms = sw.Elapsed.TotalMilliseconds;
                o.Response = o.Http.Body;
                o.Result = await TsrAnalyzer.AnalyzeAsync(o.Http.Body, request, checkRevocation, ct);
                o.Result.DownloadMs = o.Ms;
                // Both items are inserted at index 0, so Status / download time ends up first and
                // Content-Type second. Only a Content-Type that is present and differs from
                // application/timestamp-reply is a warning.
                if (!string.IsNullOrEmpty(o.Http.ContentType) &&
                    o.Http.ContentType != "application/timestamp-reply")
                    o.Result.Items.Insert(0, new ReportItem("HTTP", "Content-Type",
                        o.Http.ContentType + " (expected application/timestamp-reply)", Level.Warn));
                else
                    o.Result.Items.Insert(0, new ReportItem("HTTP", "Content-Type",
                        o.Http.ContentType ?? "-", Level.Info));
                o.Result.Items.Insert(0, new ReportItem("HTTP", "Status / download time",
                    o.Http.HttpStatus + " / " + Math.Round(o.Ms) + " ms / " + o.Http.Body.Length +
                    " bytes", Level.Info));
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                // The elapsed time is still recorded on failure, but the statistics use only
                // successful outcomes.
                o.Ms = sw.Elapsed.TotalMilliseconds;
                o.Error = ex.Message;
            }
            return o;
        }

        // ------------------------------------------------------------------
        // Settings persistence
        // ------------------------------------------------------------------

        private void LoadConfiguration(bool defaultConfig)
        {
            // When defaultConfig is true the registry is ignored and the built-in defaults are
            // used, as Restore Defaults does.
            var s = defaultConfig ? new TSAClientSettings() : Settings.LoadConfiguration();
            try
            {
                textBoxTsaUrl.Text = s.TsaUrl;
                checkBoxRequiresAuthentication.Checked = s.RequiresAuthentication;
                textBoxUsername.Text = s.Username;
                textBoxPassword.Text = s.Password;
                checkBoxRequiresPolicyOid.Checked = s.RequiresPolicyOid;
                textBoxPolicyOid.Text = s.PolicyOid;
                checkBoxIncludeNonce.Checked = s.IncludeNonce;
                checkBoxCertReq.Checked = s.RequestCert;
                // Values are clamped to what each control accepts, because NumericUpDown.Value
                // throws outside Minimum and Maximum; a HashAlgorithm of 9, for example, would
                // select index 3. An error partway through leaves the remaining controls as they
                // were.
                comboBoxHashAlgorithm.SelectedIndex =
                    Math.Max(0, Math.Min(comboBoxHashAlgorithm.Items.Count - 1, s.HashAlgorithm));
                numericUpDownTimeout.Value =
                    Math.Max(numericUpDownTimeout.Minimum, Math.Min(numericUpDownTimeout.Maximum, s.TimeoutSeconds));
                numericUpDownParallel.Value =
                    Math.Max(numericUpDownParallel.Minimum, Math.Min(numericUpDownParallel.Maximum, s.ParallelRequests));
            }
            catch
            {
            }
        }

        /// <summary>
        /// SelectedIndex -1, meaning nothing is chosen, is saved as 0.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                Settings.SaveConfiguration(new TSAClientSettings
                {
                    TsaUrl = textBoxTsaUrl.Text,
                    RequiresAuthentication = checkBoxRequiresAuthentication.Checked,
                    Username = textBoxUsername.Text,
                    Password = textBoxPassword.Text,
                    RequiresPolicyOid = checkBoxRequiresPolicyOid.Checked,
                    PolicyOid = textBoxPolicyOid.Text,
                    IncludeNonce = checkBoxIncludeNonce.Checked,
                    RequestCert = checkBoxCertReq.Checked,
                    HashAlgorithm = Math.Max(0, comboBoxHashAlgorithm.SelectedIndex),
                    TimeoutSeconds = (int)numericUpDownTimeout.Value,
                    ParallelRequests = (int)numericUpDownParallel.Value
                });
            }
            catch
            {
            }
        }

        // ------------------------------------------------------------------
        // Form logic
        // ------------------------------------------------------------------

        public TimeStampClient()
        {
            InitializeComponent();
            groupBoxInformation.PerformLayout();
            groupBoxVerifierInformation.PerformLayout();
            groupBoxVerificationResult.PerformLayout();
            // Settings are applied once the controls exist. InterfaceCoherence follows because
            // loaded values equal to the designer's fire no CheckedChanged that would update the
            // enabled states.
            LoadConfiguration(false);
            InterfaceCoherence();
            // Close from either Exit button also raises FormClosing, so every way of closing saves
            // the settings.
            FormClosing += (s, e) => SaveConfiguration();
        }

        /// <summary>
        /// Sets each dependent control's Enabled from the radio button or checkbox it belongs to.
        /// The CheckedChanged events wired to manageInterfaceEvent call it.
        /// </summary>
        private void InterfaceCoherence()
        {
            textBoxLoadTSFile.Enabled = !radioButtonSendRandomTSR.Checked;
            buttonSelectTimeStampFile.Enabled = !radioButtonSendRandomTSR.Checked;
            textBoxSaveTSRespFile.Enabled = checkBoxSaveTSRespFile.Checked;
            buttonSaveTSRespFile.Enabled = checkBoxSaveTSRespFile.Checked;
            labelUsername.Enabled = checkBoxRequiresAuthentication.Checked;
            textBoxUsername.Enabled = checkBoxRequiresAuthentication.Checked;
            labelPassword.Enabled = checkBoxRequiresAuthentication.Checked;
            textBoxPassword.Enabled = checkBoxRequiresAuthentication.Checked;
            textBoxPolicyOid.Enabled = checkBoxRequiresPolicyOid.Checked;
            numericUpDownRequests.Enabled = checkBoxSendMultipleRequests.Checked;
            labelParallel.Enabled = checkBoxSendMultipleRequests.Checked;
            numericUpDownParallel.Enabled = checkBoxSendMultipleRequests.Checked;
        }

        /// <summary>
        /// Stops at the first problem, throwing with a "Validate configuration: " prefix. Paths are
        /// compared case-insensitively after full-path expansion, so the saved response cannot
        /// replace the file being stamped. Credentials made only of spaces count as missing.
        /// </summary>
        private void ValidateConfiguration()
        {
            try
            {
                if (radioButtonTimeStampFile.Checked && !File.Exists(textBoxLoadTSFile.Text))
                    throw new Exception("The file selected to be time stamped does not exist.");

                if (checkBoxSaveTSRespFile.Checked)
                {
                    try
                    {
                        Path.GetFullPath(textBoxSaveTSRespFile.Text);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("The destination path for the TSA Response is invalid: " + ex.Message);
                    }

                    if (radioButtonTimeStampFile.Checked &&
                        string.Equals(Path.GetFullPath(textBoxLoadTSFile.Text),
                            Path.GetFullPath(textBoxSaveTSRespFile.Text), StringComparison.OrdinalIgnoreCase))
                        throw new Exception("The destination file cannot be the same as the source file.");
                }

                try
                {
                    new Uri(textBoxTsaUrl.Text);
                }
                catch (Exception ex)
                {
                    throw new Exception("Time Stamp Server URL is invalid: " + ex.Message);
                }

                if (checkBoxRequiresAuthentication.Checked &&
                    (string.IsNullOrEmpty(textBoxUsername.Text.Trim()) ||
                     string.IsNullOrEmpty(textBoxPassword.Text.Trim())))
                    throw new Exception("Invalid credentials to log in to the Time Stamp Server");

                if (checkBoxRequiresPolicyOid.Checked)
                {
                    try
                    {
                        new DerObjectIdentifier(textBoxPolicyOid.Text.Trim());
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Request Policy OID is invalid: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Validate configuration: " + ex.Message);
            }
        }

        private void manageInterfaceEvent(object sender, EventArgs e)
        {
            try { InterfaceCoherence(); }
            catch (Exception ex) { MessageBox.Show("Error: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error); }
        }

        private void buttonSelectTimeStampFile_Click(object sender, EventArgs e)
        {
            try
            {
                var file = new OpenFileDialog();
                file.Multiselect = false;
                file.Filter = "All files|*.*";
                file.Title = "Load a file for Time Stamp operation";
                if (file.ShowDialog() != DialogResult.OK) return;
                textBoxLoadTSFile.Text = file.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error on opening file for Time Stamp operation: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void buttonSaveTSRespFile_Click(object sender, EventArgs e)
        {
            try
            {
                var file = new SaveFileDialog();
                file.Filter = "Time Stamp Response (*.tsr,*.txt)|*.tsr;*.txt|All files|*.*";
                file.AddExtension = true;
                file.Title = "Save the Time Stamp Response";
                if (file.ShowDialog() != DialogResult.OK) return;
                textBoxSaveTSRespFile.Text = file.FileName;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error on saving the Time Stamp Response file: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Read once, so the clock's tick does not open the process each second.
        /// </summary>
        private static readonly DateTime ProcessStart = System.Diagnostics.Process.GetCurrentProcess().StartTime;

        /// <summary>
        /// Days are shown only from one full day on. For example, 26 h 3 min 4 s reads 1.02:03:04
        /// and 5 min reads 00:05:00.
        /// </summary>
        private void timerClock_Tick(object sender, EventArgs e)
        {
            labelDateTimeNow.Text = "System time: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            var up = DateTime.Now - ProcessStart;
            labelUptime.Text = "Up Time: " + up.ToString(up.TotalDays >= 1 ? "d\\.hh\\:mm\\:ss" : "hh\\:mm\\:ss");
        }

        private void buttonQuit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // Only signals the token; the running handler sees it and cleans up in its finally.
            try { _cts?.Cancel(); } catch { }
        }

        /// <summary>
        /// The client tab copies its report. The verifier tab copies the verdict, then a blank
        /// line, then the detailed report. Empty text is not copied.
        /// </summary>
        private void buttonCopyReport_Click(object sender, EventArgs e)
        {
            try
            {
                var text = tabControl1.SelectedTab == tabPageClient ? labelInfo.Text : labelInfoTSA.Text;
                if (tabControl1.SelectedTab == tabPageVerifier && labelResultTSA.TextLength > 0)
                    text = labelResultTSA.Text + Environment.NewLine + Environment.NewLine + text;
                if (text.Length > 0) Clipboard.SetText(text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cannot copy the report: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Sends one or more requests and shows the report of the last successful one, with
        /// statistics when more than one request was sent.
        /// </summary>
        private async void buttonRunTheTest_Click(object sender, EventArgs e)
        {
            // A second click, or a click while a verification runs, does nothing.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var ct = _cts.Token;

            try
            {
                Cursor = Cursors.WaitCursor;
                buttonRunTheTest.Enabled = false;
                buttonCancel.Enabled = true;
                labelInfo.Text = "Please wait...";

                ValidateConfiguration();

                var total = checkBoxSendMultipleRequests.Checked ? (int)numericUpDownRequests.Value : 1;
                var parallel = checkBoxSendMultipleRequests.Checked ? (int)numericUpDownParallel.Value : 1;
                // There are never more workers than requests, and never fewer than one. For
                // example, 10 requests with 64 parallel start 10 workers.
                parallel = Math.Max(1, Math.Min(parallel, total));
                var outcomes = new RequestOutcome[total];

                // Workers share next and take indexes with Interlocked.Increment. Starting at -1
                // makes the first index 0, and a worker exits once its index reaches total, so no
                // request index is sent twice.
                var next = -1;
                var done = 0;
                var wall = System.Diagnostics.Stopwatch.StartNew();
                // Revocation is checked only when exactly one request is sent. In multiple mode
                // the statistics note that it was skipped.
                var full = total == 1;
                var workers = Enumerable.Range(0, parallel).Select(_ => Task.Run(async () =>
                {
                    while (true)
                    {
                        var i = Interlocked.Increment(ref next);
                        if (i >= total) return;
                        // Cancellation is checked before each new request, and ct is also passed
                        // into SendOneAsync.
                        ct.ThrowIfCancellationRequested();
                        outcomes[i] = await SendOneAsync(full, ct);
                        var d = Interlocked.Increment(ref done);
                        // Progress is posted without waiting. The _cts check drops updates that
                        // arrive after the run has ended, so they cannot overwrite the final
                        // report.
                        BeginInvoke(new Action(() =>
                        {
                            if (!IsDisposed && total > 1 && _cts != null)
                                labelInfo.Text = "Please wait... " + d + " / " + total;
                        }));
                    }
                })).ToArray();

                // A cancelled worker ends the run with "Cancelled." and no report, and finally
                // still resets the buttons.
                try { await Task.WhenAll(workers); }
                catch (OperationCanceledException)
                {
                    labelInfo.Text = "Cancelled.";
                    return;
                }
                wall.Stop();

                // Outcome slots stay in request order, so "last" below means the highest-numbered
                // successful request, not the one that finished last.
                var ok = outcomes.Where(o => o != null && o.Error == null).ToList();
                var failed = outcomes.Where(o => o != null && o.Error != null).ToList();
                // Granted means a token came back with PKIStatus 0 or 1, which are granted and
                // grantedWithMods in RFC 3161.
                var granted = ok.Where(o => o.Result.HasToken && o.Result.Status <= 1).ToList();

                var report = new List<ReportItem>();
                // Only the last successful response is written, replacing any file already at that
                // path.
                if (checkBoxSaveTSRespFile.Checked && ok.Count > 0)
                {
                    try
                    {
                        File.WriteAllBytes(textBoxSaveTSRespFile.Text, ok[ok.Count - 1].Response);
                        report.Add(new ReportItem("Test", "Response saved", textBoxSaveTSRespFile.Text, Level.Info));
                    }
                    catch (Exception ex)
                    {
                        report.Add(new ReportItem("Test", "Response not saved", ex.Message, Level.Error));
                    }
                }
                if (ok.Count > 0) report.AddRange(ok[ok.Count - 1].Result.Items);
                // The first failed request's error goes to the top of the report.
                if (failed.Count > 0)
                    report.Insert(0, new ReportItem("Test", "Error", failed[0].Error, Level.Error));

                if (total > 1)
                {
                    var ms = ok.Select(o => o.Ms).ToList();
                    // The "failed or rejected" figure counts every request that was not granted,
                    // errors included, and the line is Ok only when all requests were granted.
                    report.Add(new ReportItem("Statistics", "Requests", total + " sent, " + granted.Count +
                        " granted, " + (total - granted.Count) + " failed or rejected, parallel: " + parallel,
                        granted.Count == total ? Level.Ok : Level.Warn));
                    if (ms.Count > 0)
                        report.Add(new ReportItem("Statistics", "Response time", "min " + Math.Round(ms.Min()) +
                            " ms, average " + Math.Round(ms.Average()) + " ms, max " + Math.Round(ms.Max()) +
                            " ms", Level.Info));
                    report.Add(new ReportItem("Statistics", "Total time", wall.Elapsed.ToString("hh\\:mm\\:ss\\.fff"), Level.Info));
                    // Example: 30 stamps granted in 15000 ms gives 30 × 60000 / 15000 = 120 stamps
                    // per minute. Max(1, …) keeps the divisor from being zero.
                    report.Add(new ReportItem("Statistics", "Throughput", Math.Round(granted.Count * 60000.0 /
                        Math.Max(1, wall.Elapsed.TotalMilliseconds)) + " stamps per minute", Level.Info));
                    report.Add(new ReportItem("Statistics", "Report", "The detailed report is for the last successful request; the revocation check is skipped in multiple-request mode", Level.Info));
                }

                ShowReport(labelInfo, report);
                // A message box appears only when a single request fails; in multiple mode the
                // report carries the error.
                if (total == 1 && failed.Count == 1)
                    MessageBox.Show("An error has occurred: " + failed[0].Error, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                labelInfo.Text = "An error has occurred: " + ex.Message;
                MessageBox.Show("An error has occurred: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
                buttonRunTheTest.Enabled = true;
                buttonCancel.Enabled = false;
                _cts?.Dispose();
                _cts = null;
            }
        }

        /// <summary>
        /// Defaults replace the control values without touching the registry, and they are saved on
        /// closing like any other edit.
        /// </summary>
        private void buttonRestoreDefaults_Click(object sender, EventArgs e)
        {
            LoadConfiguration(true);
            InterfaceCoherence();
        }

        // ------------------------------------------------------------------
        // Verifier
        // ------------------------------------------------------------------

        private void buttonOriginalDocument_Click(object sender, EventArgs e)
        {
            // Clearing both boxes keeps an old verdict from standing next to a newly chosen file.
            labelResultTSA.Clear();
            labelInfoTSA.Clear();
            var file = new OpenFileDialog();
            file.Multiselect = false;
            file.Filter = "Original Document *.*|*.*";
            file.Title = "Select the original document";
            if (file.ShowDialog() != DialogResult.OK) return;
            textBoxOriginalDocument.Text = file.FileName;
        }

        private void buttonSelectTheTimeStampResponse_Click(object sender, EventArgs e)
        {
            labelResultTSA.Clear();
            labelInfoTSA.Clear();
            var file = new OpenFileDialog();
            file.Multiselect = false;
            file.Filter = "Time Stamp Response / Token (*.tsr;*.tst;*.p7s;*.txt)|*.tsr;*.tst;*.p7s;*.txt|All files|*.*";
            file.Title = "Select the TSA Response File";
            if (file.ShowDialog() != DialogResult.OK) return;
            textBoxTimeStampResponse.Text = file.FileName;
        }

        /// <summary>
        /// Throws at the first empty, malformed or nonexistent path, with a message that names
        /// which file is at fault.
        /// </summary>
        private void verifyFileConfiguration()
        {
            if (string.IsNullOrEmpty(textBoxOriginalDocument.Text))
                throw new Exception("Select the original document.");
            try { Path.GetFullPath(textBoxOriginalDocument.Text); }
            catch (Exception ex) { throw new Exception("Invalid path for the original document: " + ex.Message); }
            if (!File.Exists(textBoxOriginalDocument.Text))
                throw new Exception("Original document file does not exist.");
            if (string.IsNullOrEmpty(textBoxTimeStampResponse.Text))
                throw new Exception("Select the TSA Response file.");
            try { Path.GetFullPath(textBoxTimeStampResponse.Text); }
            catch (Exception ex) { throw new Exception("Invalid path for TSA Response File: " + ex.Message); }
            if (!File.Exists(textBoxTimeStampResponse.Text))
                throw new Exception("TSA Response file does not exist.");
        }

        /// <summary>
        /// Verifies a saved response. It runs the analysis with revocation checks, hashes the
        /// original document with the token's algorithm, and then shows a verdict followed by the
        /// dates and hashes.
        /// </summary>
        private async void buttonCheckTSAResponse_Click(object sender, EventArgs e)
        {
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            try
            {
                Cursor = Cursors.WaitCursor;
                buttonCheckTSAResponse.Enabled = false;
                verifyFileConfiguration();

                labelResultTSA.Clear();
                labelInfoTSA.Text = "Please wait...";

                var bytes = File.ReadAllBytes(textBoxTimeStampResponse.Text);
                // Unlike SendOneAsync, no request is passed, and true turns revocation checking
                // on.
                var result = await TsrAnalyzer.AnalyzeAsync(bytes, null, true, _cts.Token);

                byte[] docHash = null;
                bool hashMatches = false;
                if (result.HasToken)
                {
                    try
                    {
                        // The document is hashed with the imprint's own algorithm, so the
                        // comparison does not depend on the client tab's hash selection.
                        docHash = HashFile(textBoxOriginalDocument.Text, result.ImprintOid);
                        hashMatches = new ReadOnlySpan<byte>(docHash).SequenceEqual(result.Imprint);
                        result.Add("Original document", "Hash (" + Oids.Name(result.ImprintOid) + ")",
                            Oids.Hex(docHash), Level.Info);
                        result.Add("Original document", "Matches the time stamp", hashMatches ?
                            "Yes" : "NO: the document is different from the one that was time stamped",
                            hashMatches ? Level.Ok : Level.Error);
                    }
                    catch (Exception ex)
                    {
                        result.Add("Original document", "Hash", ex.Message, Level.Error);
                    }
                }

                ShowReport(labelInfoTSA, result.Items);

                // Both flags are read from the report: any Error under Revocation, and an Error on
                // the item named Signature in the Signature section.
                var revError = result.Items.Any(i => i.Section == "Revocation" && i.Level == Level.Error);
                var sigError = result.Items.Any(i => i.Section == "Signature" && i.Name == "Signature" && i.Level == Level.Error);

                labelResultTSA.Clear();
                // Verdicts are tested in priority order: no token, bad signature, hash mismatch,
                // revoked, then valid. Only the first that applies is shown, and warnings alone
                // never make the result invalid.
                if (!result.HasToken)
                {
                    AppendColored(labelResultTSA, "The file does not contain a granted time stamp." + Environment.NewLine, Color.Firebrick, true);
                }
                else if (sigError)
                {
                    AppendColored(labelResultTSA, "The timestamp is altered and it is not valid." + Environment.NewLine, Color.Firebrick, true);
                    AppendColored(labelResultTSA, result.SignatureError + Environment.NewLine, Color.Firebrick);
                }
                else if (!hashMatches)
                {
                    AppendColored(labelResultTSA, "The timestamp associated with the source file is NOT valid." + Environment.NewLine, Color.Firebrick, true);
                    AppendColored(labelResultTSA, "The original document hash is different from the hash in the time stamp." + Environment.NewLine, Color.Firebrick);
                }
                else if (revError)
                {
                    AppendColored(labelResultTSA, "The timestamp associated with the source file is NOT valid." + Environment.NewLine, Color.Firebrick, true);
                    AppendColored(labelResultTSA, "The TSA certificate is revoked, see the report." + Environment.NewLine, Color.Firebrick);
                }
                else
                {
                    // Warnings from every section are counted, such as an unknown revocation
                    // status.
                    var warnings = result.Items.Count(i => i.Level == Level.Warn);
                    AppendColored(labelResultTSA, "The timestamp associated with the source file is valid." + Environment.NewLine, LevelColor(Level.Ok), true);
                    if (warnings > 0)
                        AppendColored(labelResultTSA, warnings + " warning(s) in the report." + Environment.NewLine, LevelColor(Level.Warn));
                }

                // Dates and the hash algorithm are listed whenever a token exists, even under a
                // failing verdict. The two hashes are added only when the document could be
                // hashed.
                if (result.HasToken)
                {
                    AppendColored(labelResultTSA, Environment.NewLine + "Timestamp date (UTC): " +
                        result.GenTimeUtc.ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine, SystemColors.ControlText);
                    AppendColored(labelResultTSA, "Timestamp date (local): " +
                        result.GenTimeUtc.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff") + Environment.NewLine, SystemColors.ControlText);
                    AppendColored(labelResultTSA, "Hash algorithm: " + Oids.Name(result.ImprintOid) + Environment.NewLine, SystemColors.ControlText);
                    if (docHash != null)
                        AppendColored(labelResultTSA, "Document hash: " + Oids.Hex(docHash) + Environment.NewLine +
                            "Time stamp hash: " + Oids.Hex(result.Imprint) + Environment.NewLine, SystemColors.ControlText);
                }
            }
            catch (OperationCanceledException) { return; }
            catch (Exception ex)
            {
                MessageBox.Show("An error has occurred: " + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
                buttonCheckTSAResponse.Enabled = true;
                _cts?.Dispose();
                _cts = null;
            }
        }

        // ------------------------------------------------------------------
        // Designer
        // ------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires the events. Both Exit buttons share buttonQuit_Click, and
        /// both Copy report buttons share one handler that checks the selected tab. The clock timer
        /// ticks every second, and the constructor's LoadConfiguration overwrites the text and
        /// checked values set here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TimeStampClient));
            this.buttonQuit = new System.Windows.Forms.Button();
            this.labelTimeout = new System.Windows.Forms.Label();
            this.numericUpDownTimeout = new System.Windows.Forms.NumericUpDown();
            this.labelParallel = new System.Windows.Forms.Label();
            this.numericUpDownParallel = new System.Windows.Forms.NumericUpDown();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonCopyReport = new System.Windows.Forms.Button();
            this.buttonCopyReport2 = new System.Windows.Forms.Button();
            this.labelDateTimeNow = new System.Windows.Forms.ToolStripStatusLabel();
            this.labelUptime = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.timerClock = new System.Windows.Forms.Timer(this.components);
            this.groupBoxTSASettings = new System.Windows.Forms.GroupBox();
            this.checkBoxRequiresAuthentication = new System.Windows.Forms.CheckBox();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxUsername = new System.Windows.Forms.TextBox();
            this.labelUsername = new System.Windows.Forms.Label();
            this.checkBoxIncludeNonce = new System.Windows.Forms.CheckBox();
            this.checkBoxCertReq = new System.Windows.Forms.CheckBox();
            this.textBoxPolicyOid = new System.Windows.Forms.TextBox();
            this.checkBoxRequiresPolicyOid = new System.Windows.Forms.CheckBox();
            this.comboBoxHashAlgorithm = new System.Windows.Forms.ComboBox();
            this.labelTSAHashAlgorithm = new System.Windows.Forms.Label();
            this.textBoxTsaUrl = new System.Windows.Forms.TextBox();
            this.labelTSAServerURL = new System.Windows.Forms.Label();
            this.checkBoxSaveTSRespFile = new System.Windows.Forms.CheckBox();
            this.textBoxSaveTSRespFile = new System.Windows.Forms.TextBox();
            this.buttonSaveTSRespFile = new System.Windows.Forms.Button();
            this.radioButtonSendRandomTSR = new System.Windows.Forms.RadioButton();
            this.buttonSelectTimeStampFile = new System.Windows.Forms.Button();
            this.textBoxLoadTSFile = new System.Windows.Forms.TextBox();
            this.radioButtonTimeStampFile = new System.Windows.Forms.RadioButton();
            this.buttonRunTheTest = new System.Windows.Forms.Button();
            this.groupBoxInformation = new System.Windows.Forms.GroupBox();
            this.labelInfo = new System.Windows.Forms.RichTextBox();
            this.groupBoxTSARequest = new System.Windows.Forms.GroupBox();
            this.numericUpDownRequests = new System.Windows.Forms.NumericUpDown();
            this.checkBoxSendMultipleRequests = new System.Windows.Forms.CheckBox();
            this.buttonRestoreDefaults = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageClient = new System.Windows.Forms.TabPage();
            this.tabPageVerifier = new System.Windows.Forms.TabPage();
            this.buttonQuit2 = new System.Windows.Forms.Button();
            this.groupBoxVerificationResult = new System.Windows.Forms.GroupBox();
            this.labelResultTSA = new System.Windows.Forms.RichTextBox();
            this.groupBoxVerifierInformation = new System.Windows.Forms.GroupBox();
            this.labelInfoTSA = new System.Windows.Forms.RichTextBox();
            this.groupBoxVerifierFiles = new System.Windows.Forms.GroupBox();
            this.labelTimeStampResponse = new System.Windows.Forms.Label();
            this.textBoxTimeStampResponse = new System.Windows.Forms.TextBox();
            this.labelOriginalDocument = new System.Windows.Forms.Label();
            this.buttonSelectTheTimeStampResponse = new System.Windows.Forms.Button();
            this.buttonSelectOriginalDocument = new System.Windows.Forms.Button();
            this.textBoxOriginalDocument = new System.Windows.Forms.TextBox();
            this.buttonCheckTSAResponse = new System.Windows.Forms.Button();
            this.groupBoxTSASettings.SuspendLayout();
            this.groupBoxInformation.SuspendLayout();
            this.groupBoxTSARequest.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRequests)).BeginInit();
            this.tabControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownParallel)).BeginInit();
            this.tabPageClient.SuspendLayout();
            this.tabPageVerifier.SuspendLayout();
            this.groupBoxVerificationResult.SuspendLayout();
            this.groupBoxVerifierInformation.SuspendLayout();
            this.groupBoxVerifierFiles.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonQuit
            // 
            this.buttonQuit.Location = new System.Drawing.Point(888, 424);
            this.buttonQuit.Name = "buttonQuit";
            this.buttonQuit.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonQuit.Size = new System.Drawing.Size(48, 23);
            this.buttonQuit.TabIndex = 5;
            this.buttonQuit.Text = "Exit";
            this.buttonQuit.UseVisualStyleBackColor = true;
            this.buttonQuit.Click += new System.EventHandler(this.buttonQuit_Click);
            // 
            // labelDateTimeNow
            // 
            this.labelDateTimeNow.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDateTimeNow.Name = "labelDateTimeNow";
            this.labelDateTimeNow.Size = new System.Drawing.Size(91, 17);
            this.labelDateTimeNow.Text = "System time: - ";
            this.labelDateTimeNow.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelUptime
            // 
            this.labelUptime.Name = "labelUptime";
            this.labelUptime.Size = new System.Drawing.Size(1035, 17);
            this.labelUptime.Spring = true;
            this.labelUptime.Text = "Up Time: - ";
            this.labelUptime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelDateTimeNow,
            this.labelUptime});
            this.statusStrip1.Location = new System.Drawing.Point(0, 518);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(1000, 22);
            this.statusStrip1.TabIndex = 53;
            // 
            // timerClock
            // 
            this.timerClock.Enabled = true;
            this.timerClock.Interval = 1000;
            this.timerClock.Tick += new System.EventHandler(this.timerClock_Tick);
            // 
            // groupBoxTSASettings
            // 
            this.groupBoxTSASettings.Controls.Add(this.checkBoxRequiresAuthentication);
            this.groupBoxTSASettings.Controls.Add(this.textBoxPassword);
            this.groupBoxTSASettings.Controls.Add(this.labelPassword);
            this.groupBoxTSASettings.Controls.Add(this.textBoxUsername);
            this.groupBoxTSASettings.Controls.Add(this.labelUsername);
            this.groupBoxTSASettings.Controls.Add(this.checkBoxIncludeNonce);
            this.groupBoxTSASettings.Controls.Add(this.checkBoxCertReq);
            this.groupBoxTSASettings.Controls.Add(this.textBoxPolicyOid);
            this.groupBoxTSASettings.Controls.Add(this.checkBoxRequiresPolicyOid);
            this.groupBoxTSASettings.Controls.Add(this.comboBoxHashAlgorithm);
            this.groupBoxTSASettings.Controls.Add(this.labelTSAHashAlgorithm);
            this.groupBoxTSASettings.Controls.Add(this.textBoxTsaUrl);
            this.groupBoxTSASettings.Controls.Add(this.labelTSAServerURL);
            this.groupBoxTSASettings.Location = new System.Drawing.Point(6, 6);
            this.groupBoxTSASettings.Name = "groupBoxTSASettings";
            this.groupBoxTSASettings.Size = new System.Drawing.Size(364, 199);
            this.groupBoxTSASettings.TabIndex = 42;
            this.groupBoxTSASettings.TabStop = false;
            this.groupBoxTSASettings.Text = "Server Settings";
            // 
            // checkBoxRequiresAuthentication
            // 
            this.checkBoxRequiresAuthentication.AutoSize = true;
            this.checkBoxRequiresAuthentication.Location = new System.Drawing.Point(9, 54);
            this.checkBoxRequiresAuthentication.Name = "checkBoxRequiresAuthentication";
            this.checkBoxRequiresAuthentication.Size = new System.Drawing.Size(226, 17);
            this.checkBoxRequiresAuthentication.TabIndex = 53;
            this.checkBoxRequiresAuthentication.Text = "Time Stamp Server requires authentication";
            this.checkBoxRequiresAuthentication.UseVisualStyleBackColor = true;
            this.checkBoxRequiresAuthentication.CheckedChanged += new System.EventHandler(this.manageInterfaceEvent);
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Enabled = false;
            this.textBoxPassword.Location = new System.Drawing.Point(258, 75);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.Size = new System.Drawing.Size(100, 20);
            this.textBoxPassword.TabIndex = 52;
            this.textBoxPassword.UseSystemPasswordChar = true;
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Enabled = false;
            this.labelPassword.Location = new System.Drawing.Point(197, 79);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 51;
            this.labelPassword.Text = "Password:";
            // 
            // textBoxUsername
            // 
            this.textBoxUsername.Enabled = false;
            this.textBoxUsername.Location = new System.Drawing.Point(88, 76);
            this.textBoxUsername.Name = "textBoxUsername";
            this.textBoxUsername.Size = new System.Drawing.Size(100, 20);
            this.textBoxUsername.TabIndex = 50;
            // 
            // labelUsername
            // 
            this.labelUsername.AutoSize = true;
            this.labelUsername.Enabled = false;
            this.labelUsername.Location = new System.Drawing.Point(27, 78);
            this.labelUsername.Name = "labelUsername";
            this.labelUsername.Size = new System.Drawing.Size(58, 13);
            this.labelUsername.TabIndex = 49;
            this.labelUsername.Text = "Username:";
            // 
            // checkBoxIncludeNonce
            // 
            this.checkBoxIncludeNonce.AutoSize = true;
            this.checkBoxIncludeNonce.Location = new System.Drawing.Point(9, 160);
            this.checkBoxIncludeNonce.Name = "checkBoxIncludeNonce";
            this.checkBoxIncludeNonce.Size = new System.Drawing.Size(165, 17);
            this.checkBoxIncludeNonce.TabIndex = 48;
            this.checkBoxIncludeNonce.Text = "Include a NONCE in Request";
            this.checkBoxIncludeNonce.UseVisualStyleBackColor = true;
            // 
            // textBoxPolicyOid
            // 
            this.textBoxPolicyOid.Enabled = false;
            this.textBoxPolicyOid.Location = new System.Drawing.Point(135, 120);
            this.textBoxPolicyOid.Name = "textBoxPolicyOid";
            this.textBoxPolicyOid.Size = new System.Drawing.Size(223, 20);
            this.textBoxPolicyOid.TabIndex = 47;
            this.textBoxPolicyOid.Text = "1.3.6.1.4.1.13762.3";
            // 
            // checkBoxRequiresPolicyOid
            // 
            this.checkBoxRequiresPolicyOid.AutoSize = true;
            this.checkBoxRequiresPolicyOid.Location = new System.Drawing.Point(9, 123);
            this.checkBoxRequiresPolicyOid.Name = "checkBoxRequiresPolicyOid";
            this.checkBoxRequiresPolicyOid.Size = new System.Drawing.Size(122, 17);
            this.checkBoxRequiresPolicyOid.TabIndex = 46;
            this.checkBoxRequiresPolicyOid.Text = "Request Policy OID:";
            this.checkBoxRequiresPolicyOid.UseVisualStyleBackColor = true;
            this.checkBoxRequiresPolicyOid.CheckedChanged += new System.EventHandler(this.manageInterfaceEvent);
            // 
            // comboBoxHashAlgorithm
            // 
            this.comboBoxHashAlgorithm.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHashAlgorithm.FormattingEnabled = true;
            this.comboBoxHashAlgorithm.Items.AddRange(new object[] {
            "SHA1",
            "SHA256",
            "SHA384",
            "SHA512"});
            this.comboBoxHashAlgorithm.Location = new System.Drawing.Point(271, 157);
            this.comboBoxHashAlgorithm.Name = "comboBoxHashAlgorithm";
            this.comboBoxHashAlgorithm.Size = new System.Drawing.Size(86, 21);
            this.comboBoxHashAlgorithm.TabIndex = 45;
            // 
            // labelTSAHashAlgorithm
            // 
            this.labelTSAHashAlgorithm.AutoSize = true;
            this.labelTSAHashAlgorithm.Location = new System.Drawing.Point(184, 161);
            this.labelTSAHashAlgorithm.Name = "labelTSAHashAlgorithm";
            this.labelTSAHashAlgorithm.Size = new System.Drawing.Size(81, 13);
            this.labelTSAHashAlgorithm.TabIndex = 44;
            this.labelTSAHashAlgorithm.Text = "Hash Algorithm:";
            // 
            // textBoxTsaUrl
            // 
            this.textBoxTsaUrl.Location = new System.Drawing.Point(135, 19);
            this.textBoxTsaUrl.Name = "textBoxTsaUrl";
            this.textBoxTsaUrl.Size = new System.Drawing.Size(223, 20);
            this.textBoxTsaUrl.TabIndex = 43;
            this.textBoxTsaUrl.Text = "https://tsa.demo-vendor.example/tsa/get.aspx";
            // 
            // labelTSAServerURL
            // 
            this.labelTSAServerURL.AutoSize = true;
            this.labelTSAServerURL.Location = new System.Drawing.Point(6, 22);
            this.labelTSAServerURL.Name = "labelTSAServerURL";
            this.labelTSAServerURL.Size = new System.Drawing.Size(125, 13);
            this.labelTSAServerURL.TabIndex = 0;
            this.labelTSAServerURL.Text = "Time Stamp Server URL:";
            // 
            // checkBoxSaveTSRespFile
            // 
            this.checkBoxSaveTSRespFile.AutoSize = true;
            this.checkBoxSaveTSRespFile.Location = new System.Drawing.Point(9, 94);
            this.checkBoxSaveTSRespFile.Name = "checkBoxSaveTSRespFile";
            this.checkBoxSaveTSRespFile.Size = new System.Drawing.Size(179, 17);
            this.checkBoxSaveTSRespFile.TabIndex = 43;
            this.checkBoxSaveTSRespFile.Text = "Save the Time Stamp Response";
            this.checkBoxSaveTSRespFile.UseVisualStyleBackColor = true;
            this.checkBoxSaveTSRespFile.CheckedChanged += new System.EventHandler(this.manageInterfaceEvent);
            // 
            // textBoxSaveTSRespFile
            // 
            this.textBoxSaveTSRespFile.Enabled = false;
            this.textBoxSaveTSRespFile.Location = new System.Drawing.Point(30, 115);
            this.textBoxSaveTSRespFile.Name = "textBoxSaveTSRespFile";
            this.textBoxSaveTSRespFile.Size = new System.Drawing.Size(285, 20);
            this.textBoxSaveTSRespFile.TabIndex = 44;
            // 
            // buttonSaveTSRespFile
            // 
            this.buttonSaveTSRespFile.Enabled = false;
            this.buttonSaveTSRespFile.Location = new System.Drawing.Point(321, 112);
            this.buttonSaveTSRespFile.Name = "buttonSaveTSRespFile";
            this.buttonSaveTSRespFile.Size = new System.Drawing.Size(37, 23);
            this.buttonSaveTSRespFile.TabIndex = 48;
            this.buttonSaveTSRespFile.Text = "...";
            this.buttonSaveTSRespFile.UseVisualStyleBackColor = true;
            this.buttonSaveTSRespFile.Click += new System.EventHandler(this.buttonSaveTSRespFile_Click);
            // 
            // radioButtonSendRandomTSR
            // 
            this.radioButtonSendRandomTSR.AutoSize = true;
            this.radioButtonSendRandomTSR.Checked = true;
            this.radioButtonSendRandomTSR.Location = new System.Drawing.Point(9, 19);
            this.radioButtonSendRandomTSR.Name = "radioButtonSendRandomTSR";
            this.radioButtonSendRandomTSR.Size = new System.Drawing.Size(199, 17);
            this.radioButtonSendRandomTSR.TabIndex = 46;
            this.radioButtonSendRandomTSR.TabStop = true;
            this.radioButtonSendRandomTSR.Text = "Send a random Time Stamp Request";
            this.radioButtonSendRandomTSR.UseVisualStyleBackColor = true;
            this.radioButtonSendRandomTSR.CheckedChanged += new System.EventHandler(this.manageInterfaceEvent);
            // 
            // buttonSelectTimeStampFile
            // 
            this.buttonSelectTimeStampFile.Enabled = false;
            this.buttonSelectTimeStampFile.Location = new System.Drawing.Point(321, 45);
            this.buttonSelectTimeStampFile.Name = "buttonSelectTimeStampFile";
            this.buttonSelectTimeStampFile.Size = new System.Drawing.Size(37, 23);
            this.buttonSelectTimeStampFile.TabIndex = 47;
            this.buttonSelectTimeStampFile.Text = "...";
            this.buttonSelectTimeStampFile.UseVisualStyleBackColor = true;
            this.buttonSelectTimeStampFile.Click += new System.EventHandler(this.buttonSelectTimeStampFile_Click);
            // 
            // textBoxLoadTSFile
            // 
            this.textBoxLoadTSFile.Enabled = false;
            this.textBoxLoadTSFile.Location = new System.Drawing.Point(121, 47);
            this.textBoxLoadTSFile.Name = "textBoxLoadTSFile";
            this.textBoxLoadTSFile.Size = new System.Drawing.Size(194, 20);
            this.textBoxLoadTSFile.TabIndex = 44;
            // 
            // radioButtonTimeStampFile
            // 
            this.radioButtonTimeStampFile.AutoSize = true;
            this.radioButtonTimeStampFile.Location = new System.Drawing.Point(9, 48);
            this.radioButtonTimeStampFile.Name = "radioButtonTimeStampFile";
            this.radioButtonTimeStampFile.Size = new System.Drawing.Size(109, 17);
            this.radioButtonTimeStampFile.TabIndex = 46;
            this.radioButtonTimeStampFile.Text = "Time Stamp a file:";
            this.radioButtonTimeStampFile.UseVisualStyleBackColor = true;
            this.radioButtonTimeStampFile.CheckedChanged += new System.EventHandler(this.manageInterfaceEvent);
            // 
            // buttonRunTheTest
            // 
            this.buttonRunTheTest.Location = new System.Drawing.Point(774, 424);
            this.buttonRunTheTest.Name = "buttonRunTheTest";
            this.buttonRunTheTest.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonRunTheTest.Size = new System.Drawing.Size(108, 23);
            this.buttonRunTheTest.TabIndex = 49;
            this.buttonRunTheTest.Text = "Run a Test";
            this.buttonRunTheTest.UseVisualStyleBackColor = true;
            this.buttonRunTheTest.Click += new System.EventHandler(this.buttonRunTheTest_Click);
            // 
            // groupBoxInformation
            // 
            this.groupBoxInformation.Controls.Add(this.labelInfo);
            this.groupBoxInformation.Location = new System.Drawing.Point(376, 6);
            this.groupBoxInformation.Name = "groupBoxInformation";
            this.groupBoxInformation.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.groupBoxInformation.Size = new System.Drawing.Size(586, 410);
            this.groupBoxInformation.TabIndex = 49;
            this.groupBoxInformation.TabStop = false;
            this.groupBoxInformation.Text = "Time Stamp Response Information";
            // 
            // labelInfo
            // 
            this.labelInfo.Location = new System.Drawing.Point(6, 16);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInfo.ReadOnly = true;
            this.labelInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelInfo.BackColor = System.Drawing.SystemColors.Control;
            this.labelInfo.DetectUrls = false;
            this.labelInfo.WordWrap = true;
            this.labelInfo.Font = new System.Drawing.Font("Consolas", 8.5F);
            this.labelInfo.Size = new System.Drawing.Size(314, 360);
            this.labelInfo.TabIndex = 0;
            // 
            // groupBoxTSARequest
            // 
            this.groupBoxTSARequest.Controls.Add(this.numericUpDownRequests);
            this.groupBoxTSARequest.Controls.Add(this.labelTimeout);
            this.groupBoxTSARequest.Controls.Add(this.numericUpDownTimeout);
            this.groupBoxTSARequest.Controls.Add(this.labelParallel);
            this.groupBoxTSARequest.Controls.Add(this.numericUpDownParallel);
            this.groupBoxTSARequest.Controls.Add(this.checkBoxSendMultipleRequests);
            this.groupBoxTSARequest.Controls.Add(this.checkBoxSaveTSRespFile);
            this.groupBoxTSARequest.Controls.Add(this.radioButtonSendRandomTSR);
            this.groupBoxTSARequest.Controls.Add(this.buttonSelectTimeStampFile);
            this.groupBoxTSARequest.Controls.Add(this.textBoxSaveTSRespFile);
            this.groupBoxTSARequest.Controls.Add(this.buttonSaveTSRespFile);
            this.groupBoxTSARequest.Controls.Add(this.radioButtonTimeStampFile);
            this.groupBoxTSARequest.Controls.Add(this.textBoxLoadTSFile);
            this.groupBoxTSARequest.Location = new System.Drawing.Point(6, 211);
            this.groupBoxTSARequest.Name = "groupBoxTSARequest";
            this.groupBoxTSARequest.Size = new System.Drawing.Size(364, 207);
            this.groupBoxTSARequest.TabIndex = 48;
            this.groupBoxTSARequest.TabStop = false;
            this.groupBoxTSARequest.Text = "Request";
            // 
            // numericUpDownRequests
            // 
            this.numericUpDownRequests.Enabled = false;
            this.numericUpDownRequests.Increment = new decimal(new int[] {
            5,
            0,
            0,
            0});
            this.numericUpDownRequests.Location = new System.Drawing.Point(150, 146);
            this.numericUpDownRequests.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
            this.numericUpDownRequests.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownRequests.Name = "numericUpDownRequests";
            this.numericUpDownRequests.Size = new System.Drawing.Size(103, 20);
            this.numericUpDownRequests.TabIndex = 50;
            this.numericUpDownRequests.ThousandsSeparator = true;
            this.numericUpDownRequests.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // checkBoxSendMultipleRequests
            // 
            this.checkBoxSendMultipleRequests.AutoSize = true;
            this.checkBoxSendMultipleRequests.Location = new System.Drawing.Point(9, 147);
            this.checkBoxSendMultipleRequests.Name = "checkBoxSendMultipleRequests";
            this.checkBoxSendMultipleRequests.Size = new System.Drawing.Size(135, 17);
            this.checkBoxSendMultipleRequests.TabIndex = 49;
            this.checkBoxSendMultipleRequests.Text = "Send multiple requests:";
            this.checkBoxSendMultipleRequests.UseVisualStyleBackColor = true;
            this.checkBoxSendMultipleRequests.CheckedChanged += new System.EventHandler(this.manageInterfaceEvent);
            // 
            // labelTimeout
            // 
            this.labelTimeout.AutoSize = true;
            this.labelTimeout.Location = new System.Drawing.Point(9, 178);
            this.labelTimeout.Name = "labelTimeout";
            this.labelTimeout.Size = new System.Drawing.Size(70, 13);
            this.labelTimeout.TabIndex = 60;
            this.labelTimeout.Text = "Timeout (sec):";
            // 
            // numericUpDownTimeout
            // 
            this.numericUpDownTimeout.Location = new System.Drawing.Point(100, 175);
            this.numericUpDownTimeout.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this.numericUpDownTimeout.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownTimeout.Name = "numericUpDownTimeout";
            this.numericUpDownTimeout.Size = new System.Drawing.Size(60, 20);
            this.numericUpDownTimeout.TabIndex = 61;
            this.numericUpDownTimeout.Value = new decimal(new int[] {
            30,
            0,
            0,
            0});
            // 
            // labelParallel
            // 
            this.labelParallel.AutoSize = true;
            this.labelParallel.Location = new System.Drawing.Point(178, 178);
            this.labelParallel.Name = "labelParallel";
            this.labelParallel.Size = new System.Drawing.Size(98, 13);
            this.labelParallel.TabIndex = 62;
            this.labelParallel.Text = "Parallel requests:";
            // 
            // numericUpDownParallel
            // 
            this.numericUpDownParallel.Location = new System.Drawing.Point(290, 175);
            this.numericUpDownParallel.Maximum = new decimal(new int[] {
            64,
            0,
            0,
            0});
            this.numericUpDownParallel.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownParallel.Name = "numericUpDownParallel";
            this.numericUpDownParallel.Size = new System.Drawing.Size(56, 20);
            this.numericUpDownParallel.TabIndex = 63;
            this.numericUpDownParallel.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // buttonCancel
            // 
            this.buttonCancel.Enabled = false;
            this.buttonCancel.Location = new System.Drawing.Point(660, 424);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonCancel.Size = new System.Drawing.Size(108, 23);
            this.buttonCancel.TabIndex = 64;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // buttonCopyReport
            // 
            this.buttonCopyReport.Location = new System.Drawing.Point(376, 424);
            this.buttonCopyReport.Name = "buttonCopyReport";
            this.buttonCopyReport.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.buttonCopyReport.Size = new System.Drawing.Size(108, 23);
            this.buttonCopyReport.TabIndex = 65;
            this.buttonCopyReport.Text = "Copy report";
            this.buttonCopyReport.UseVisualStyleBackColor = true;
            this.buttonCopyReport.Click += new System.EventHandler(this.buttonCopyReport_Click);
            // 
            // buttonCopyReport2
            // 
            this.buttonCopyReport2.Location = new System.Drawing.Point(376, 424);
            this.buttonCopyReport2.Name = "buttonCopyReport2";
            this.buttonCopyReport2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.buttonCopyReport2.Size = new System.Drawing.Size(108, 23);
            this.buttonCopyReport2.TabIndex = 66;
            this.buttonCopyReport2.Text = "Copy report";
            this.buttonCopyReport2.UseVisualStyleBackColor = true;
            this.buttonCopyReport2.Click += new System.EventHandler(this.buttonCopyReport_Click);
            // 
            // buttonRestoreDefaults
            // 
            this.buttonRestoreDefaults.Location = new System.Drawing.Point(15, 424);
            this.buttonRestoreDefaults.Name = "buttonRestoreDefaults";
            this.checkBoxCertReq.AutoSize = true;
            this.checkBoxCertReq.Checked = true;
            this.checkBoxCertReq.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCertReq.Location = new System.Drawing.Point(9, 180);
            this.checkBoxCertReq.Name = "checkBoxCertReq";
            this.checkBoxCertReq.Size = new System.Drawing.Size(230, 17);
            this.checkBoxCertReq.TabIndex = 70;
            this.checkBoxCertReq.Text = "Request the TSA certificate in the response (certReq)";
            this.checkBoxCertReq.UseVisualStyleBackColor = true;
            this.buttonRestoreDefaults.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.buttonRestoreDefaults.Size = new System.Drawing.Size(109, 23);
            this.buttonRestoreDefaults.TabIndex = 51;
            this.buttonRestoreDefaults.Text = "Restore Defaults";
            this.buttonRestoreDefaults.UseVisualStyleBackColor = true;
            this.buttonRestoreDefaults.Click += new System.EventHandler(this.buttonRestoreDefaults_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageClient);
            this.tabControl1.Controls.Add(this.tabPageVerifier);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(976, 516);
            this.tabControl1.TabIndex = 52;
            // 
            // tabPageClient
            // 
            this.tabPageClient.Controls.Add(this.groupBoxTSASettings);
            this.tabPageClient.Controls.Add(this.buttonRestoreDefaults);
            this.tabPageClient.Controls.Add(this.groupBoxTSARequest);
            this.tabPageClient.Controls.Add(this.groupBoxInformation);
            this.tabPageClient.Controls.Add(this.buttonQuit);
            this.tabPageClient.Controls.Add(this.buttonCancel);
            this.tabPageClient.Controls.Add(this.buttonCopyReport);
            this.tabPageClient.Controls.Add(this.buttonRunTheTest);
            this.tabPageClient.Location = new System.Drawing.Point(4, 22);
            this.tabPageClient.Name = "tabPageClient";
            this.tabPageClient.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageClient.Size = new System.Drawing.Size(968, 490);
            this.tabPageClient.TabIndex = 0;
            this.tabPageClient.Text = "Time Stamp Client";
            this.tabPageClient.UseVisualStyleBackColor = true;
            // 
            // tabPageVerifier
            // 
            this.tabPageVerifier.Controls.Add(this.buttonQuit2);
            this.tabPageVerifier.Controls.Add(this.buttonCopyReport2);
            this.tabPageVerifier.Controls.Add(this.groupBoxVerificationResult);
            this.tabPageVerifier.Controls.Add(this.groupBoxVerifierInformation);
            this.tabPageVerifier.Controls.Add(this.groupBoxVerifierFiles);
            this.tabPageVerifier.Controls.Add(this.buttonCheckTSAResponse);
            this.tabPageVerifier.Location = new System.Drawing.Point(4, 22);
            this.tabPageVerifier.Name = "tabPageVerifier";
            this.tabPageVerifier.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageVerifier.Size = new System.Drawing.Size(968, 490);
            this.tabPageVerifier.TabIndex = 1;
            this.tabPageVerifier.Text = "Time Stamp Verifier";
            this.tabPageVerifier.UseVisualStyleBackColor = true;
            // 
            // buttonQuit2
            // 
            this.buttonQuit2.Location = new System.Drawing.Point(888, 424);
            this.buttonQuit2.Name = "buttonQuit2";
            this.buttonQuit2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.buttonQuit2.Size = new System.Drawing.Size(48, 23);
            this.buttonQuit2.TabIndex = 57;
            this.buttonQuit2.Text = "Exit";
            this.buttonQuit2.UseVisualStyleBackColor = true;
            this.buttonQuit2.Click += new System.EventHandler(this.buttonQuit_Click);
            // 
            // groupBoxVerificationResult
            // 
            this.groupBoxVerificationResult.Controls.Add(this.labelResultTSA);
            this.groupBoxVerificationResult.Location = new System.Drawing.Point(6, 210);
            this.groupBoxVerificationResult.Name = "groupBoxVerificationResult";
            this.groupBoxVerificationResult.Size = new System.Drawing.Size(364, 206);
            this.groupBoxVerificationResult.TabIndex = 55;
            this.groupBoxVerificationResult.TabStop = false;
            this.groupBoxVerificationResult.Text = "Timestamp Verification Result";
            // 
            // labelResultTSA
            // 
            this.labelResultTSA.Location = new System.Drawing.Point(6, 13);
            this.labelResultTSA.Name = "labelResultTSA";
            this.labelResultTSA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelResultTSA.ReadOnly = true;
            this.labelResultTSA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelResultTSA.BackColor = System.Drawing.SystemColors.Control;
            this.labelResultTSA.DetectUrls = false;
            this.labelResultTSA.WordWrap = true;
            this.labelResultTSA.Font = new System.Drawing.Font("Consolas", 8.5F);
            this.labelResultTSA.Size = new System.Drawing.Size(684, 164);
            this.labelResultTSA.TabIndex = 1;
            // 
            // groupBoxVerifierInformation
            // 
            this.groupBoxVerifierInformation.Controls.Add(this.labelInfoTSA);
            this.groupBoxVerifierInformation.Location = new System.Drawing.Point(376, 6);
            this.groupBoxVerifierInformation.Name = "groupBoxVerifierInformation";
            this.groupBoxVerifierInformation.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
            this.groupBoxVerifierInformation.Size = new System.Drawing.Size(586, 410);
            this.groupBoxVerifierInformation.TabIndex = 54;
            this.groupBoxVerifierInformation.TabStop = false;
            this.groupBoxVerifierInformation.Text = "Time Stamp Response Information";
            // 
            // labelInfoTSA
            // 
            this.labelInfoTSA.Location = new System.Drawing.Point(6, 16);
            this.labelInfoTSA.Name = "labelInfoTSA";
            this.labelInfoTSA.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelInfoTSA.ReadOnly = true;
            this.labelInfoTSA.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.labelInfoTSA.BackColor = System.Drawing.SystemColors.Control;
            this.labelInfoTSA.DetectUrls = false;
            this.labelInfoTSA.WordWrap = true;
            this.labelInfoTSA.Font = new System.Drawing.Font("Consolas", 8.5F);
            this.labelInfoTSA.Size = new System.Drawing.Size(314, 173);
            this.labelInfoTSA.TabIndex = 0;
            // 
            // groupBoxVerifierFiles
            // 
            this.groupBoxVerifierFiles.Controls.Add(this.labelTimeStampResponse);
            this.groupBoxVerifierFiles.Controls.Add(this.textBoxTimeStampResponse);
            this.groupBoxVerifierFiles.Controls.Add(this.labelOriginalDocument);
            this.groupBoxVerifierFiles.Controls.Add(this.buttonSelectTheTimeStampResponse);
            this.groupBoxVerifierFiles.Controls.Add(this.buttonSelectOriginalDocument);
            this.groupBoxVerifierFiles.Controls.Add(this.textBoxOriginalDocument);
            this.groupBoxVerifierFiles.Location = new System.Drawing.Point(6, 6);
            this.groupBoxVerifierFiles.Name = "groupBoxVerifierFiles";
            this.groupBoxVerifierFiles.Size = new System.Drawing.Size(364, 198);
            this.groupBoxVerifierFiles.TabIndex = 53;
            this.groupBoxVerifierFiles.TabStop = false;
            // 
            // labelTimeStampResponse
            // 
            this.labelTimeStampResponse.AutoSize = true;
            this.labelTimeStampResponse.Location = new System.Drawing.Point(6, 119);
            this.labelTimeStampResponse.Name = "labelTimeStampResponse";
            this.labelTimeStampResponse.Size = new System.Drawing.Size(201, 13);
            this.labelTimeStampResponse.TabIndex = 20;
            this.labelTimeStampResponse.Text = "Select the associated timestamp file (.tsr):";
            // 
            // textBoxTimeStampResponse
            // 
            this.textBoxTimeStampResponse.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxTimeStampResponse.Location = new System.Drawing.Point(53, 146);
            this.textBoxTimeStampResponse.Name = "textBoxTimeStampResponse";
            this.textBoxTimeStampResponse.Size = new System.Drawing.Size(305, 20);
            this.textBoxTimeStampResponse.TabIndex = 19;
            // 
            // labelOriginalDocument
            // 
            this.labelOriginalDocument.AutoSize = true;
            this.labelOriginalDocument.Location = new System.Drawing.Point(6, 42);
            this.labelOriginalDocument.Name = "labelOriginalDocument";
            this.labelOriginalDocument.Size = new System.Drawing.Size(110, 13);
            this.labelOriginalDocument.TabIndex = 11;
            this.labelOriginalDocument.Text = "Select the original file:";
            // 
            // buttonSelectTheTimeStampResponse
            // 
            this.buttonSelectTheTimeStampResponse.Location = new System.Drawing.Point(15, 145);
            this.buttonSelectTheTimeStampResponse.Name = "buttonSelectTheTimeStampResponse";
            this.buttonSelectTheTimeStampResponse.Size = new System.Drawing.Size(32, 20);
            this.buttonSelectTheTimeStampResponse.TabIndex = 15;
            this.buttonSelectTheTimeStampResponse.Text = "...";
            this.buttonSelectTheTimeStampResponse.UseVisualStyleBackColor = true;
            this.buttonSelectTheTimeStampResponse.Click += new System.EventHandler(this.buttonSelectTheTimeStampResponse_Click);
            // 
            // buttonSelectOriginalDocument
            // 
            this.buttonSelectOriginalDocument.Location = new System.Drawing.Point(15, 64);
            this.buttonSelectOriginalDocument.Name = "buttonSelectOriginalDocument";
            this.buttonSelectOriginalDocument.Size = new System.Drawing.Size(32, 20);
            this.buttonSelectOriginalDocument.TabIndex = 15;
            this.buttonSelectOriginalDocument.Text = "...";
            this.buttonSelectOriginalDocument.UseVisualStyleBackColor = true;
            this.buttonSelectOriginalDocument.Click += new System.EventHandler(this.buttonOriginalDocument_Click);
            // 
            // textBoxOriginalDocument
            // 
            this.textBoxOriginalDocument.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxOriginalDocument.Location = new System.Drawing.Point(53, 64);
            this.textBoxOriginalDocument.Name = "textBoxOriginalDocument";
            this.textBoxOriginalDocument.Size = new System.Drawing.Size(305, 20);
            this.textBoxOriginalDocument.TabIndex = 16;
            // 
            // buttonCheckTSAResponse
            // 
            this.buttonCheckTSAResponse.Location = new System.Drawing.Point(15, 424);
            this.buttonCheckTSAResponse.Name = "buttonCheckTSAResponse";
            this.buttonCheckTSAResponse.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.buttonCheckTSAResponse.Size = new System.Drawing.Size(108, 23);
            this.buttonCheckTSAResponse.TabIndex = 52;
            this.buttonCheckTSAResponse.Text = "Timestamp Check";
            this.buttonCheckTSAResponse.UseVisualStyleBackColor = true;
            this.buttonCheckTSAResponse.Click += new System.EventHandler(this.buttonCheckTSAResponse_Click);
            // 
            // TimeStampClient
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1000, 540);
            this.MinimumSize = new System.Drawing.Size(760, 580);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = true;
            this.Name = "TimeStampClient";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Time Stamp Client and Verifier";
            this.groupBoxTSASettings.ResumeLayout(false);
            this.groupBoxTSASettings.PerformLayout();
            this.groupBoxInformation.ResumeLayout(false);
            this.groupBoxTSARequest.ResumeLayout(false);
            this.groupBoxTSARequest.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownRequests)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTimeout)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownParallel)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageClient.ResumeLayout(false);
            this.tabPageVerifier.ResumeLayout(false);
            this.groupBoxVerificationResult.ResumeLayout(false);
            this.groupBoxVerifierInformation.ResumeLayout(false);
            this.groupBoxVerifierFiles.ResumeLayout(false);
            this.groupBoxVerifierFiles.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
