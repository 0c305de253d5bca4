using System;
using System.Reflection;
using System.Threading;
using FenriRix;
using Xunit;

// The device tests share the one stand-in device.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// These tests run one at a time because they share the one device.
    /// </summary>
    public class TeldenexTests
    {
        /// <summary>
        /// Waits for a status event that satisfies the condition.
        /// </summary>
        private static TeldenexState WaitForStatus(Teldenex device, Func<TeldenexState, bool> condition)
        {
            TeldenexState found = null;
            ManualResetEvent seen = new ManualResetEvent(false);
            TeldenexChangedEventHandler handler = (sender, e) =>
            {
                if (condition(e.TeldenexState))
                {
                    found = e.TeldenexState;
                    seen.Set();
                }
            };
            // Only events raised after subscribing count, so the condition must hold in a status
            // that arrives after this call.
            device.OnTeldenexChanged += handler;
            // Waits up to 5 s. The timeout result is ignored, and the assert on found fails
            // instead.
            seen.WaitOne(5000);
            device.OnTeldenexChanged -= handler;
            Assert.NotNull(found);
            return found;
        }

        [Fact]
        public void ConnectFindsTheDeviceAndReadsBackKeptSettings()
        {
            // No SaveSettings is called; the second connection still reads these values back.
            using (Teldenex first = new Teldenex())
            {
                first.Connect();
                first.SetDwellTime(120);
                first.SetIdleTime(30);
                first.SetHoldTime(40);
                first.SetStartRamp(10);
                first.SetEndRamp(200);
                first.SetAttenStep(5);
                first.SetProfileLength(3);
                first.SetProfileElement(2, 270);
            }
            using (Teldenex second = new Teldenex())
            {
                second.Connect();
                TeldenexState state = second.TeldenexState;
                Assert.True(state.HaveDevice);
                Assert.Equal(4672, state.DeviceType);
                Assert.Equal("LPS-802", state.RFDevParameters.VnxModel);
                // Above 8400, so the element-19 write-back stays off until the last test turns it
                // on.
                Assert.True(UInt32.Parse(state.RFDevParameters.VnxSerialNumber) > 8400);
                Assert.Equal(new UInt32[] { 120, 30, 40, 10, 200, 5, 3 }, new UInt32[] { state.DwellTime,
                    state.IdleTime, state.HoldTime, state.SweepStart, state.SweepEnd, state.PhaseStep, state.ProfileLength });
                Assert.Equal(270, state.Profile[2]);
            }
        }

        [Fact]
        public void SetThenGetRoundTrips()
        {
            using (Teldenex device = new Teldenex())
            {
                device.Connect();
                device.SetFrequency(61000);
                device.SetAttenStep2(2);
                device.SetDwellTime2(2);
                device.SetRFOn(true);
                device.GetFrequency();
                device.GetPhaseStep2();
                device.GetDwellTime2();
                // Cleared locally so the assert shows that GetRF_On read the value back.
                device.TeldenexState.RF_On = false;
                device.GetRF_On();
                Assert.Equal(61000u, device.TeldenexState.Frequency);
                Assert.Equal(2u, device.TeldenexState.PhaseStep2);
                Assert.Equal(2u, device.TeldenexState.DwellTime2);
                Assert.True(device.TeldenexState.RF_On);
            }
        }

        [Fact]
        public void SweepAndProfileShowInStatus()
        {
            using (Teldenex device = new Teldenex())
            {
                device.Connect();
                device.SetStartRamp(0);
                device.SetEndRamp(300);
                device.SetAttenStep(10);
                device.SetSweepDirection(false);
                device.SetSweepMode(true);
                device.SetBiDirMode(true);
                device.StartSweep(true, 0);
                // Waits for at least one frame of the running sweep.
                TeldenexState state = WaitForStatus(device, s => s.SweepActive && s.FrameNumber >= 1);
                Assert.True(state.SweepRepeat && state.SweepBidirectional && !state.SweepDirection);
                UInt32 angle = state.PhaseAngle;
                // The direction is down, so the next status must show a lower angle.
                WaitForStatus(device, s => s.PhaseAngle < angle);

                device.StartSweep(false, 0);
                // Stopping the sweep also leaves no profile active.
                WaitForStatus(device, s => !s.SweepActive && !s.ProfileActive);
                device.StartProfile(true, 0);
                WaitForStatus(device, s => s.ProfileActive);
                device.StartProfile(false, 0);
            }
        }

        [Fact]
        public void PhaseAngleShowsAndSaveClearsChanged()
        {
            using (Teldenex device = new Teldenex())
            {
                device.Connect();
                device.SetPhaseAngle(123);
                WaitForStatus(device, s => s.PhaseAngle == 123 && s.ParamsChanged);
                device.SaveSettings();
                WaitForStatus(device, s => !s.ParamsChanged);
            }
        }

        [Fact]
        public void ProfileElementsAreKeptAndClamped()
        {
            using (Teldenex device = new Teldenex())
            {
                device.Connect();
                // 60 is clamped to 50.
                device.SetProfileLength(60);
                device.GetProfileLength();
                Assert.Equal(50u, device.TeldenexState.ProfileLength);
                device.SetProfileElement(49, 77);
                // Cleared locally so the assert shows the value came from the device.
                device.TeldenexState.Profile[49] = 0;
                // An index past 49 reads element 49.
                device.GetProfileElement(70);
                Assert.Equal(77, device.TeldenexState.Profile[49]);
                device.SetProfileLength(0);

                // A device with a serial number of 8400 or lower has element 19 written back after
                // each call; it keeps the value last set.
                typeof(Teldenex).GetField("mNeedProfileFix", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(device, true);
                device.SetProfileElement(19, 45);
                // Any unrelated call triggers the write-back.
                device.GetFrequency();
                device.GetProfileElement(19);
                Assert.Equal(45, device.TeldenexState.Profile[19]);
            }
        }
    }
}
