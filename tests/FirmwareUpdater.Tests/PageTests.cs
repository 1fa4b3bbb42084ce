/*
 * Drives the program's pages on Ui's shared UI thread: the start page and its Next, the guide's
 * note for each STUB_BLUETOOTH setting, the settings link, the retry page and dragging each page
 * with the mouse. Private controls and currForm are read by reflection through Ui.Field. Pages are
 * changed by clicking Next, or by setting Common.NextPage and closing currForm. Tests that leave a
 * page open end with Ui.Leave, which resets NextPage to FormGuide before disposing that page.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using MelriZa;
using WelsaTec;
using Xunit;

namespace FirmwareUpdater.Tests
{
    public class PageTests
    {
        [Fact]
        public void StartShowsGuideWithProductNameAndNextOpensUpdatePage()
        {
            appContextDevice app = Ui.Start();
            Form guide = Ui.Page(app);

            Assert.IsType<Form_Guide>(guide);
            Assert.Equal("DEMO SPEAKER FIRMWARE UPDATER", Ui.Run(() => Ui.Field<Label>(guide, "labelHeader").Text));

            Ui.Click(guide, "buttonNext");
            // The change of page after the click is awaited by polling currForm instead of being
            // read right away.
            Ui.WaitFor(() => Ui.Field<Form>(app, "currForm") is Form_Update);
            Form update = Ui.Page(app);
            Assert.True(Ui.Run(() => update.Visible && Ui.Field<Button>(update, "buttonNext").Enabled));
            Ui.Leave(update);
        }

        [Theory]
        [InlineData("none", false, "donotdetectble4")]
        [InlineData("off", false, "pcmusthaveble")]
        [InlineData("on", true, "laptoppower")]
        public void GuideShowsBluetoothState(string bluetooth, bool nextEnabled, string note)
        {
            // The setting is given before the page is built, and cleared in finally so that later
            // tests see none.
            Environment.SetEnvironmentVariable("STUB_BLUETOOTH", bluetooth);
            try
            {
                // The guide is built here directly, not through appContextDevice, so
                // Common.updateInfo is given a fresh UpdateInfo first.
                Common.updateInfo = new UpdateInfo();
                Form_Guide guide = Ui.Run(() => { var page = new Form_Guide(); page.Show(); return page; });

                // The expected text is read by name from the non-public static ResourceStr
                // property, so the test follows the localized resources rather than fixed strings.
                string expected = (string)typeof(Form_Guide).Assembly.GetType("WelsaTec.Localization.ResourceStr")
                    .GetProperty(note, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(expected, Ui.Run(() => Ui.Field<Label>(guide, "labelNote1").Text));
                Assert.Equal(nextEnabled, Ui.Run(() => Ui.Field<Button>(guide, "buttonNext").Enabled));
                Ui.Run(() => guide.Dispose());
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_BLUETOOTH", null);
            }
        }

        [Fact]
        public void GuideLinkOpensBluetoothSettingsAndChecksAgainOnceTheyClose()
        {
            Environment.SetEnvironmentVariable("STUB_BLUETOOTH", "off");
            try
            {
                Form guide = Ui.Page(Ui.Start());
                Ui.Run(() =>
                {
                    LinkLabel link = Ui.Field<LinkLabel>(guide, "labelNote2");
                    // OnLinkClicked is invoked by reflection with the first link to imitate a
                    // user's click.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                        .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                });
                // The user turns Bluetooth on in the settings; the page checks again once they close.
                Environment.SetEnvironmentVariable("STUB_BLUETOOTH", "on");

                Ui.WaitFor(() => Ui.Field<Button>(guide, "buttonNext").Enabled);
                // Once Bluetooth is on, both notes change: the first to laptoppower and the link
                // to shutdownrazerapps.
                Assert.True(Ui.Run(() => Ui.Field<Label>(guide, "labelNote1").Text == WelsaTec.Localization.ResourceStr.laptoppower
                    && Ui.Field<LinkLabel>(guide, "labelNote2").Text == WelsaTec.Localization.ResourceStr.shutdownrazerapps));
                Ui.Leave(guide);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STUB_BLUETOOTH", null);
            }
        }

        [Fact]
        public void RetryPageNextReturnsToUpdatePage()
        {
            appContextDevice app = Ui.Start();
            Ui.Click(Ui.Page(app), "buttonNext");
            Ui.WaitFor(() => Ui.Field<Form>(app, "currForm") is Form_Update);

            Ui.Run(() =>
            {
                // NextPage is set before the current form closes, so closing it moves to the retry
                // page.
                Common.NextPage = PageIndex.FormRetry;
                Ui.Field<Form>(app, "currForm").Close();
            });
            // The retry page is read at once after the close, with no waiting.
            Form retry = Ui.Page(app);
            Assert.IsType<Form_Retry>(retry);

            // Next on the retry page brings back a visible update page, with no waiting.
            Ui.Click(retry, "buttonNext");
            Form update = Ui.Page(app);
            Assert.IsType<Form_Update>(update);
            Assert.True(Ui.Run(() => update.Visible));
            Ui.Leave(update);
        }

        [Fact]
        public void EveryPageMovesWithTheMouse()
        {
            Common.updateInfo = new UpdateInfo();
            // Each page type is created fresh on the UI thread by its own factory.
            foreach (Func<Form> create in new Func<Form>[] { () => new Form_Guide(), () => new Form_Update(), () => new Form_Success(), () => new Form_Retry() })
            {
                Point moved = Ui.Run(() =>
                {
                    Form page = create();
                    // A manual start position keeps the Location of (10, 10) when the page is
                    // shown.
                    page.StartPosition = FormStartPosition.Manual;
                    page.Location = new Point(10, 10);
                    page.Show();
                    MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
                    MethodInfo move = typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The press is at (5, 5) and the move is to (25, 45), an offset of (20, 40)
                    // that, added to (10, 10), gives the expected (30, 50).
                    down.Invoke(page, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                    move.Invoke(page, new object[] { new MouseEventArgs(MouseButtons.Left, 0, 25, 45, 0) });
                    Point location = page.Location;
                    // NextPage is reset to the guide before dispose, as Ui.Leave also does.
                    Common.NextPage = PageIndex.FormGuide;
                    page.Dispose();
                    return location;
                });
                Assert.Equal(new Point(30, 50), moved);
            }
        }
    }
}
