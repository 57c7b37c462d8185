/*
 * Opens the form and pumps messages, for up to 3000 ms, until the timer has filled every status
 * bar label so that none still ends in "- "; then checks the system time and up time formats.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TimeStampClient.Tests
{
    public class StatusBarTests
    {
        [Fact]
        public void SystemTimeAndUpTimeAreShownAfterATick()
        {
            using (var d = new FormDriver())
            {
                var labels = d.Find<StatusStrip>("statusStrip1").Items.Cast<ToolStripItem>().ToList();
                Assert.True(d.Pump(() => labels.All(l => !l.Text.EndsWith("- ")), 3000));
                Assert.Matches(@"^System time: \d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", labels[0].Text);
                Assert.Matches(@"^Up Time: \d\d:\d\d:\d\d$", labels[1].Text);
            }
        }
    }
}
