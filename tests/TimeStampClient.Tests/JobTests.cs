/*
 * Drives the main form end to end through FormDriver against a TsaStub server, with one fact for
 * each user job. The jobs are stamping random data or a file, saving and verifying a response,
 * parallel runs, cancelling, validation, credentials, defaults, stored settings, copying reports
 * and the file choosers. xUnit shares one TsaStub across the class through the class fixture. Each
 * test instance gets its own temporary folder and starts from cleared settings; the constructor
 * sets both up and Dispose removes them. Open, Document, Stamp and Verify build the common steps:
 * Open points the form at a server, Stamp fills the stamping fields and runs, and Verify moves to
 * the verifier tab and waits for its verdict.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TimeStampClient.Tests
{
    /// <summary>
    /// One test a job, through the form as Program creates it, against the stand-in TSA.
    /// </summary>
    public class JobTests : IClassFixture<TsaStub>, IDisposable
    {
        /// <summary>
        /// Shared by every test in the class, so its serial counter and revocation state carry from
        /// test to test; tests that revoke or need credentials start their own TsaStub instead.
        /// </summary>
        private readonly TsaStub _stub;
        /// <summary>
        /// Unique for each test instance, since xUnit creates one per fact, so documents and
        /// responses of different tests never collide; Dispose deletes it recursively.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "tsc-" + Guid.NewGuid().ToString("N"));

        public JobTests(TsaStub stub)
        {
            _stub = stub;
            Directory.CreateDirectory(_dir);
            // Clearing stored settings first makes the form open with defaults rather than with
            // whatever an earlier test saved when its form closed.
            FormDriver.ClearSettings();
        }

        public void Dispose()
        {
            // Cleared again on the way out because closing a form saves its settings, as
            // SettingsAreSavedOnClose shows, and those would otherwise reach the next test.
            FormDriver.ClearSettings();
            Directory.Delete(_dir, true);
        }

        private FormDriver Open(string url = null)
        {
            var d = new FormDriver();
            // The URL defaults to the shared server; tests that run their own TsaStub pass its
            // Url. Every other field keeps what the form loaded.
            d.Find<TextBox>("textBoxTsaUrl").Text = url ?? _stub.Url;
            return d;
        }

        private string Document(string name, string text = "the document")
        {
            // Returns the full path inside this test's folder. Documents written with the default
            // text have the same content and therefore the same hash.
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Time stamps a file and saves the response.</summary>
        private static string Stamp(FormDriver d, string document, string response)
        {
            // File mode and the save checkbox are what make RunTest stamp the given document and
            // write the response; by default a run stamps random data, as RunATestWithRandomData
            // relies on.
            d.Find<RadioButton>("radioButtonTimeStampFile").Checked = true;
            d.Find<TextBox>("textBoxLoadTSFile").Text = document;
            d.Find<CheckBox>("checkBoxSaveTSRespFile").Checked = true;
            d.Find<TextBox>("textBoxSaveTSRespFile").Text = response;
            return d.RunTest();
        }

        /// <summary>Runs the verifier's Timestamp Check and returns its verdict.</summary>
        private static string Verify(FormDriver d, string document, string response)
        {
            // Tab index 1 holds the verifier controls filled below.
            d.Find<TabControl>("tabControl1").SelectedIndex = 1;
            d.Find<TextBox>("textBoxOriginalDocument").Text = document;
            d.Find<TextBox>("textBoxTimeStampResponse").Text = response;
            d.Click("buttonCheckTSAResponse");
            // The check finishes asynchronously. The test also waits for the button to be enabled
            // again, so that a verdict left in the label by an earlier Verify call is not taken
            // for the new one.
            Assert.True(d.Pump(() => d.Text("labelResultTSA").Length > 0 && d.Find<Button>("buttonCheckTSAResponse").Enabled));
            return d.Text("labelResultTSA");
        }

        [Fact]
        public void RunATestWithRandomData()
        {
            using (var d = Open())
            {
                // With no file chosen the run stamps random data; the lines checked cover the
                // status, the signature and both revocation sources the server publishes, OCSP and
                // CRL.
                var report = d.RunTest();
                Assert.Contains("PKIStatus: 0 (granted)", report);
                Assert.Contains("Signature: Valid", report);
                Assert.Contains("Signature algorithm: RSA (1.2.840.113549.1.1.1)", report);
                Assert.Contains("/ocsp: GOOD", report);
                Assert.Contains("/ca.crl: certificate not revoked", report);
            }
        }

        [Fact]
        public void TimeStampAFileWithNonceAndPolicy()
        {
            var document = Document("a.txt");
            using (var d = Open())
            {
                // The nonce and the policy are the request fields whose echo in the response the
                // report compares. The expected imprint is recomputed here with SHA-256, which
                // RestoreDefaults shows is the default hash.
                d.Find<CheckBox>("checkBoxIncludeNonce").Checked = true;
                d.Find<CheckBox>("checkBoxRequiresPolicyOid").Checked = true;
                d.Find<RadioButton>("radioButtonTimeStampFile").Checked = true;
                d.Find<TextBox>("textBoxLoadTSFile").Text = document;
                var report = d.RunTest();
                using (var sha = SHA256.Create())
                    Assert.Contains("Message imprint: " + Oids.Hex(sha.ComputeHash(File.ReadAllBytes(document))), report);
                Assert.Contains("(matches the request)", report);
                Assert.Contains("Requested policy: 1.3.6.1.4.1.13762.3 (same)", report);
                Assert.Contains("Imprint matches the request: Yes", report);
            }
        }

        [Fact]
        public void SaveTheResponseAndVerifyIt()
        {
            var document = Document("b.txt");
            var response = Path.Combine(_dir, "b.tsr");
            using (var d = Open())
            {
                // The report must name the chosen response path, and the file must exist on disk
                // before the verifier can read it.
                Assert.Contains("Response saved: " + response, Stamp(d, document, response));
                Assert.True(File.Exists(response));
                Assert.StartsWith("The timestamp associated with the source file is valid.", Verify(d, document, response));
            }
        }

        [Fact]
        public void MultipleRequestsInParallel()
        {
            using (var d = Open())
            {
                // Six requests with three in parallel; the summary counts sent, granted and
                // failed, so all six must be granted.
                d.Find<CheckBox>("checkBoxSendMultipleRequests").Checked = true;
                d.Find<NumericUpDown>("numericUpDownRequests").Value = 6;
                d.Find<NumericUpDown>("numericUpDownParallel").Value = 3;
                var report = d.RunTest();
                Assert.Contains("Requests: 6 sent, 6 granted, 0 failed or rejected, parallel: 3", report);
                Assert.Contains("Throughput:", report);
            }
        }

        [Fact]
        public void CancelARunningTest()
        {
            using (var d = Open())
            {
                d.Find<CheckBox>("checkBoxSendMultipleRequests").Checked = true;
                // 2000 requests at two in parallel keep the run busy long enough for Cancel to be
                // pressed while it is still going.
                d.Find<NumericUpDown>("numericUpDownRequests").Value = 2000;
                d.Find<NumericUpDown>("numericUpDownParallel").Value = 2;
                d.Click("buttonRunTheTest");
                // Cancel is clicked only after the info label shows the run in progress, so the
                // click reaches a running test.
                Assert.True(d.Pump(() => d.Text("labelInfo").StartsWith("Please wait... ")));
                d.Click("buttonCancel");
                // The run button coming back marks the end of the run, and the label must then
                // report a cancel rather than a finished run.
                Assert.True(d.Pump(() => d.Find<Button>("buttonRunTheTest").Enabled));
                Assert.Equal("Cancelled.", d.Text("labelInfo"));
            }
        }

        [Fact]
        public void ValidationStopsTheRequest()
        {
            var document = Document("c.txt");
            // Each case pairs a change to the form with the expected start of its validation
            // message; every case must fail before any request reaches the server.
            var cases = new Tuple<Action<FormDriver>, string>[]
            {
                Tuple.Create<Action<FormDriver>, string>(d => d.Find<TextBox>("textBoxLoadTSFile").Text = "",
                    "The file selected to be time stamped does not exist."),
                Tuple.Create<Action<FormDriver>, string>(d => d.Find<TextBox>("textBoxLoadTSFile").Text = document + ".missing",
                    "The file selected to be time stamped does not exist."),
                Tuple.Create<Action<FormDriver>, string>(d =>
                {
                    d.Find<TextBox>("textBoxLoadTSFile").Text = document;
                    d.Find<CheckBox>("checkBoxSaveTSRespFile").Checked = true;
                    // Saving the response over the document being stamped is rejected.
                    d.Find<TextBox>("textBoxSaveTSRespFile").Text = document;
                }, "The destination file cannot be the same as the source file."),
                Tuple.Create<Action<FormDriver>, string>(d =>
                {
                    d.Find<TextBox>("textBoxLoadTSFile").Text = document;
                    // A URL with no scheme or host is rejected.
                    d.Find<TextBox>("textBoxTsaUrl").Text = "tsa/get";
                }, "Time Stamp Server URL is invalid: "),
                Tuple.Create<Action<FormDriver>, string>(d =>
                {
                    d.Find<TextBox>("textBoxLoadTSFile").Text = document;
                    d.Find<CheckBox>("checkBoxRequiresAuthentication").Checked = true;
                    // A username made of a single space counts as invalid credentials.
                    d.Find<TextBox>("textBoxUsername").Text = " ";
                }, "Invalid credentials to log in to the Time Stamp Server"),
                Tuple.Create<Action<FormDriver>, string>(d =>
                {
                    d.Find<TextBox>("textBoxLoadTSFile").Text = document;
                    d.Find<CheckBox>("checkBoxRequiresPolicyOid").Checked = true;
                    // A policy OID with a non-numeric arc is rejected.
                    d.Find<TextBox>("textBoxPolicyOid").Text = "1.2.x";
                }, "Request Policy OID is invalid: ")
            };
            foreach (var c in cases)
            {
                // Each case starts from cleared settings, so values set by the previous case do
                // not carry over.
                FormDriver.ClearSettings();
                // The serial advances only when the server signs a reply, so finding it unchanged
                // afterwards proves that no request was sent.
                var serial = _stub.Serial;
                using (var d = Open())
                {
                    d.Find<RadioButton>("radioButtonTimeStampFile").Checked = true;
                    c.Item1(d);
                    Assert.StartsWith("An error has occurred: Validate configuration: " + c.Item2, d.RunTest());
                    // Exactly one message box, the one for the validation error, must have been
                    // shown and closed by the driver.
                    Assert.Equal(1, d.MessageBoxesClosed);
                }
                Assert.Equal(serial, _stub.Serial);
            }
        }

        [Fact]
        public void BasicCredentialsAreSent()
        {
            // A separate server that requires these credentials; the shared server is started
            // without any.
            using (var stub = new TsaStub("alice", "s3cret"))
            using (var d = Open(stub.Url))
            {
                d.Find<CheckBox>("checkBoxRequiresAuthentication").Checked = true;
                d.Find<TextBox>("textBoxUsername").Text = "alice";
                d.Find<TextBox>("textBoxPassword").Text = "s3cret";
                Assert.Contains("PKIStatus: 0 (granted)", d.RunTest());
                // The same form with a changed password must get HTTP 401 into its report instead
                // of a granted response.
                d.Find<TextBox>("textBoxPassword").Text = "wrong";
                Assert.Contains("HTTP 401", d.RunTest());
            }
        }

        [Fact]
        public void RestoreDefaults()
        {
            using (var d = Open())
            {
                // Three fields are moved away from their defaults, so each assertion after the
                // click shows a reset.
                d.Find<ComboBox>("comboBoxHashAlgorithm").SelectedIndex = 0;
                d.Find<CheckBox>("checkBoxRequiresPolicyOid").Checked = true;
                d.Find<NumericUpDown>("numericUpDownTimeout").Value = 5;
                d.Click("buttonRestoreDefaults");
                // A new TSAClientSettings supplies the default URL, so the test does not repeat
                // it.
                Assert.Equal(new TSAClientSettings().TsaUrl, d.Text("textBoxTsaUrl"));
                Assert.Equal("SHA256", d.Text("comboBoxHashAlgorithm"));
                Assert.False(d.Find<CheckBox>("checkBoxRequiresPolicyOid").Checked);
                // The policy box follows its checkbox, so unticking the box also disables the
                // field.
                Assert.False(d.Find<TextBox>("textBoxPolicyOid").Enabled);
                Assert.Equal(30, d.Find<NumericUpDown>("numericUpDownTimeout").Value);
            }
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndOutOfRangeValuesLoadAsDefaults()
        {
            using (var d = Open())
            {
                // Closing the form writes these values, and the next FormDriver loads them back.
                d.Find<NumericUpDown>("numericUpDownParallel").Value = 8;
                d.Find<ComboBox>("comboBoxHashAlgorithm").SelectedIndex = 2;
                d.Find<TextBox>("textBoxPassword").Text = "s3cret";
                d.Form.Close();
            }
            // This form is opened without Open, so the URL it shows is the stored one, which Open
            // had set to the shared server.
            using (var d = new FormDriver())
            {
                Assert.Equal(_stub.Url, d.Text("textBoxTsaUrl"));
                Assert.Equal(8, d.Find<NumericUpDown>("numericUpDownParallel").Value);
                Assert.Equal("SHA384", d.Text("comboBoxHashAlgorithm"));
                Assert.Equal("s3cret", d.Text("textBoxPassword"));
            }
            // Values are written straight into the form's registry key to see how loading treats
            // numbers it does not accept.
            using (var key = Registry.CurrentUser.CreateSubKey(FormDriver.KeyPath))
            {
                // The password is not stored as text
                Assert.DoesNotContain("s3cret", Encoding.UTF8.GetString((byte[])key.GetValue("Password")));
                // 601 seconds and hash index 4 are expected to load as the defaults 30 and SHA256
                // instead of failing the form.
                key.SetValue("TimeoutSeconds", 601);
                key.SetValue("HashAlgorithm", 4);
            }
            using (var d = new FormDriver())
            {
                Assert.Equal(30, d.Find<NumericUpDown>("numericUpDownTimeout").Value);
                Assert.Equal("SHA256", d.Text("comboBoxHashAlgorithm"));
            }
        }

        [Fact]
        public void CopyReportOnBothTabs()
        {
            var document = Document("d.txt");
            var response = Path.Combine(_dir, "d.tsr");
            using (var d = Open())
            {
                // The stamping tab's copy button must copy the report exactly as RunTest returned
                // it.
                var report = Stamp(d, document, response);
                d.Click("buttonCopyReport");
                Assert.Equal(report, Clipboard.GetText());
                var verdict = Verify(d, document, response);
                // The verifier's copy joins the verdict and the detail label with one blank line
                // between them.
                d.Click("buttonCopyReport2");
                Assert.Equal(verdict + Environment.NewLine + Environment.NewLine + d.Text("labelInfoTSA"), Clipboard.GetText());
            }
        }

        [Fact]
        public void VerifierFindsAlteredDocumentsAndRevokedCertificates()
        {
            var document = Document("e.txt");
            var response = Path.Combine(_dir, "e.tsr");
            // A server of its own, because revoking the TSA certificate on the shared server would
            // fail every later test in the class.
            using (var stub = new TsaStub())
            using (var d = Open(stub.Url))
            {
                Stamp(d, document, response);
                Assert.StartsWith("The timestamp associated with the source file is valid.", Verify(d, document, response));
                // Different content gives a different hash, so the same response no longer matches
                // the new document.
                var changed = Document("e2.txt", "another document");
                Assert.Contains("The original document hash is different", Verify(d, changed, response));
                // After revocation, the same document and response that just verified must fail,
                // with both the OCSP responder and the CRL reporting the certificate as revoked.
                stub.Revoke();
                var verdict = Verify(d, document, response);
                Assert.StartsWith("The timestamp associated with the source file is NOT valid.", verdict);
                Assert.Contains("The TSA certificate is revoked", verdict);
                Assert.Contains("/ocsp: REVOKED", d.Text("labelInfoTSA"));
                Assert.Contains("/ca.crl: REVOKED", d.Text("labelInfoTSA"));
            }
        }

        [Fact]
        public void FileChoosersAndExit()
        {
            var document = Document("f.txt");
            var response = Path.Combine(_dir, "f.tsr");
            using (var d = Open())
            {
                string file = null;
                // A user types the file's name into the chooser and clicks Open or Save.
                d.OnDialog = f =>
                {
                    // Single needs exactly one editable combo box and exactly one Open or Save
                    // button, so the test fails loudly if the dialog has a different layout.
                    f.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    f.Controls.OfType<Button>().Single(b => b.Text == "Open" || b.Text == "Save").PerformClick();
                };
                d.Find<RadioButton>("radioButtonTimeStampFile").Checked = true;
                d.Find<CheckBox>("checkBoxSaveTSRespFile").Checked = true;
                // The handler reads file each time a dialog opens, so it is set before every
                // click.
                file = document;
                d.Click("buttonSelectTimeStampFile");
                Assert.Equal(document, d.Text("textBoxLoadTSFile"));
                file = response;
                d.Click("buttonSaveTSRespFile");
                Assert.Equal(response, d.Text("textBoxSaveTSRespFile"));
                d.Find<TabControl>("tabControl1").SelectedIndex = 1;
                file = document;
                d.Click("buttonSelectOriginalDocument");
                Assert.Equal(document, d.Text("textBoxOriginalDocument"));
                // The verifier tab's quit button must close and dispose the form.
                d.Click("buttonQuit2");
                Assert.True(d.Form.IsDisposed);
            }
        }
    }
}
