using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using FenriRix;
using RFSynth;
using WelvaNia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests for the window, the profile file and the entry controls.
    /// </summary>
    public class WelvaNiaTests
    {
        /// <summary>
        /// Runs the action, closing each message box that it opens, and gives their captions.
        /// </summary>
        private static List<string> ClosingMessageBoxes(Action action)
        {
            List<string> captions = new List<string>();
            // A Forms timer ticks on this thread's message loop, which the modal message box keeps
            // running.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Copied to an array first because closing a box changes OpenForms.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(form => form.GetType().Name == "MessageBoxForm").ToArray())
                    {
                        captions.Add(box.Text);
                        box.Close();
                    }
                };
                timer.Start();
                action();
            }
            return captions;
        }

        [Fact]
        public void MainFormShowsTheDeviceAndLoadsAndSavesAProfile()
        {
            string input = Path.GetTempFileName();
            string output = Path.GetTempFileName();
            // Seconds become milliseconds: 0.5 gives 500 and 1.25 gives 1250. The element 400 is
            // clamped to 360.
            File.WriteAllText(input, "dwell=0.5\nidle=1.25\nlength=4\n10\n90\n180\n400\n");
            using (Teldenex device = new Teldenex())
            {
                // A valid sweep step, so that closing the window validates it without a message box.
                device.Connect();
                device.SetAttenStep(1);
            }
            using (MainForm form = new MainForm())
            {
                form.Show();
                string[] texts = form.Controls.OfType<Label>().Select(label => label.Text).ToArray();
                // The device label shows the model and serial number.
                Assert.Contains(texts, text => text.Contains("LPS-802") && text.Contains("8512"));

                form.LoadProfile(input);
                // A separate connection reads back what LoadProfile wrote.
                using (Teldenex device = new Teldenex())
                {
                    device.Connect();
                    TeldenexState state = device.TeldenexState;
                    Assert.Equal(new UInt32[] { 500, 1250, 4 }, new UInt32[] { state.ProfileDwell, state.ProfileIdle, state.ProfileLength });
                    Assert.Equal(new UInt16[] { 10, 90, 180, 360 }, state.Profile.Take(4).ToArray());
                }

                form.SaveProfile(output);
                // Times are written with three decimals and elements with one.
                Assert.Equal(new[] { "dwell=0.500", "idle=1.250", "length=4", "10.0", "90.0", "180.0", "360.0" },
                    File.ReadAllLines(output));
                form.Close();
            }
        }

        [Fact]
        public void ProfileImportClampsValuesAndTakesSeconds()
        {
            string input = Path.GetTempFileName();
            // -5 becomes 0 and 500 becomes 360. Idle is 9 s, or 9000 ms, which is over the 5000
            // limit, so it becomes 0.
            File.WriteAllText(input, "dwell=0.25\nidle=9\nlength=3\n-5\n12.5\n500\n");
            ProfileIO profile = new ProfileIO();
            Assert.True(profile.ImportProfile(input, 360, 5000, 5000));
            Assert.Equal(250u, profile.DwellTime);
            Assert.Equal(0u, profile.IdleTime);
            Assert.Equal(3u, profile.ProfileLength);
            Assert.Equal(new float[] { 0, 12.5f, 360 }, profile.Profile.Take(3).ToArray());

            // A line with no '=' is warned of, and the rest is still read.
            File.WriteAllText(input, "dwell\nlength=2\n");
            Assert.Single(ClosingMessageBoxes(() => profile.ImportProfile(input, 360, 5000, 5000)));
            Assert.Equal(1u, profile.DwellTime);
            Assert.Equal(2u, profile.ProfileLength);
        }

        [Fact]
        public void ProfileExportWritesPointDecimalsAndImportReadsThemInAnyCulture()
        {
            string output = Path.GetTempFileName();
            ProfileIO profile = new ProfileIO { DwellTime = 1500, IdleTime = 20, ProfileLength = 2 };
            profile.Profile[0] = 12.5f;
            profile.Profile[1] = 300;
            ProfileIO imported = new ProfileIO();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German culture uses a comma as the decimal separator. The file must still use
            // points.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                profile.ExportProfile(output);
                imported.ImportProfile(output, 360, 5000, 5000);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // 1500 ms is written as "1.500" and 20 ms as "0.020".
            Assert.Equal(new[] { "dwell=1.500", "idle=0.020", "length=2", "12.5", "300.0" }, File.ReadAllLines(output));
            Assert.Equal(new UInt32[] { 1500, 20, 2 }, new UInt32[] { imported.DwellTime, imported.IdleTime, imported.ProfileLength });
            Assert.Equal(new float[] { 12.5f, 300 }, imported.Profile.Take(2).ToArray());
        }

        [Theory]
        [InlineData("45", true)]
        [InlineData("400", false)]
        [InlineData("abc", false)]
        [InlineData("45.5", false)]
        public void NumericEntryValidatesRangeNumbersAndResolution(string text, bool valid)
        {
            using (NumericEntryTextBox box = new NumericEntryTextBox("Phase Angle", 0, 360, 1.0, "deg"))
            {
                box.Text = text;
                Assert.Equal(valid, box.IsValidated);
            }
        }

        [Fact]
        public void LeavingANumericEntryRestoresOrRoundsBadText()
        {
            using (Form form = new Form())
            {
                NumericEntryTextBox empty = new NumericEntryTextBox("Step", 1, 10, 1.0, "deg");
                NumericEntryTextBox offset = new NumericEntryTextBox("Offset", -10, 10, 0.1, "deg");
                form.Controls.Add(empty);
                form.Controls.Add(offset);
                form.Show();
                offset.Text = "-2.75";
                // One message box for each box.
                Assert.Equal(2, ClosingMessageBoxes(() => form.ValidateChildren()).Count);
                // No valid text was ever entered, so the box stays empty and not valid.
                Assert.Equal("", empty.Text);
                Assert.False(empty.IsValidated);
                // -2.75 is rounded to the 0.1 resolution, giving -2.8, shown in the current
                // culture's format.
                Assert.Equal((-2.8).ToString("0.0"), offset.Text);
                Assert.True(offset.IsValidated);
            }
        }

        [Theory]
        [InlineData(OnOffState.On, true)]
        [InlineData(OnOffState.Off, false)]
        public void IndicatorLampIsGreenWhenOnAndRedWhenOff(OnOffState state, bool green)
        {
            using (OnOffIndicator lamp = new OnOffIndicator(30, 0, 0))
            using (Bitmap bitmap = new Bitmap(30, 30))
            {
                lamp.State = state;
                lamp.DrawToBitmap(bitmap, new Rectangle(0, 0, 30, 30));
                // A pixel near the bottom middle of the 30-pixel lamp.
                Color edge = bitmap.GetPixel(15, 28);
                Assert.Equal(green, edge.G > edge.R);
                Assert.Equal(!green, edge.R > edge.G);
            }
        }
    }
}
