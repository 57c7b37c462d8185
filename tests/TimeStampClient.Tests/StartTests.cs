/*
 * Stores a full settings object through Settings, opens a form and checks that the stored values
 * reach the controls. HashAlgorithm 3 must show as SHA512, and RequiresAuthentication must enable
 * the username box. The finally block clears the stored settings even when an assertion fails, so
 * other tests still start from defaults.
 */
using System.Windows.Forms;
using Xunit;

namespace TimeStampClient.Tests
{
    public class StartTests
    {
        [Fact]
        public void FormOpensWithTheStoredSettings()
        {
            Settings.SaveConfiguration(new TSAClientSettings
            {
                TsaUrl = "http://127.0.0.1:9/tsa",
                RequiresAuthentication = true,
                Username = "alice",
                Password = "secret",
                HashAlgorithm = 3,
                TimeoutSeconds = 45,
                IncludeNonce = true
            });
            try
            {
                using (var d = new FormDriver())
                {
                    Assert.Equal("Time Stamp Client and Verifier", d.Form.Text);
                    Assert.Equal("http://127.0.0.1:9/tsa", d.Text("textBoxTsaUrl"));
                    Assert.Equal("alice", d.Text("textBoxUsername"));
                    Assert.True(d.Find<TextBox>("textBoxUsername").Enabled);
                    Assert.Equal("SHA512", d.Text("comboBoxHashAlgorithm"));
                    Assert.Equal(45, d.Find<NumericUpDown>("numericUpDownTimeout").Value);
                    Assert.True(d.Find<CheckBox>("checkBoxIncludeNonce").Checked);
                }
            }
            finally
            {
                FormDriver.ClearSettings();
            }
        }
    }
}
