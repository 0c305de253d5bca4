using System;
using System.Drawing;
using System.Windows.Forms;
using FenriRix;
using RFSynth;

namespace WelvaNia
{
    /// <summary>
    /// The main window: shows the attached phase shifter and its live phase angle, and sets its
    /// RF output, phase angle, sweep and profile.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// Created in OnLoad, so it is null until the window loads; the constructor never touches
        /// the device.
        /// </summary>
        private Teldenex mTeldenex;

        private Label mDeviceLabel;
        private Label mStatusLabel;
        private OnOffIndicator mRFIndicator;
        private CheckBox mRFOn;
        private NumericEntryTextBox mPhaseAngle;
        private NumericEntryTextBox mSweepStart;
        private NumericEntryTextBox mSweepEnd;
        private NumericEntryTextBox mSweepStep;
        private CheckBox mUp;
        private CheckBox mRepeat;
        private CheckBox mBidirectional;

        /// <summary>
        /// Builds the window; the device is connected when it loads.
        /// </summary>
        public MainForm()
        {
            this.Text = "LPS Phase Shifter";
            this.ClientSize = new Size(420, 280);

            mDeviceLabel = Add(new Label(), 10, 10, 300);
            mStatusLabel = Add(new Label(), 10, 35, 300);
            mRFIndicator = new OnOffIndicator(24, 380, 10);
            this.Controls.Add(mRFIndicator);
            mRFOn = Add(new CheckBox(), 10, 60, 100);
            mRFOn.Text = "RF On";

            Add(new Label(), 10, 95, 90).Text = "Phase Angle";
            // These ranges hold only until OnLoad replaces them with the device's limits.
            mPhaseAngle = Add(new NumericEntryTextBox("Phase Angle", 0, 360, 1.0, "deg"), 100, 92, 60);
            AddButton("Set", 170, 90, OnSetPhaseAngle);

            Add(new Label(), 10, 130, 40).Text = "Start";
            mSweepStart = Add(new NumericEntryTextBox("Start", 0, 360, 1.0, "deg"), 50, 127, 60);
            Add(new Label(), 120, 130, 40).Text = "End";
            mSweepEnd = Add(new NumericEntryTextBox("End", 0, 360, 1.0, "deg"), 160, 127, 60);
            Add(new Label(), 230, 130, 40).Text = "Step";
            mSweepStep = Add(new NumericEntryTextBox("Step", 1, 360, 1.0, "deg"), 270, 127, 60);

            mUp = Add(new CheckBox(), 10, 160, 60);
            mUp.Text = "Up";
            // Checked sends "up" as the sweep direction.
            mUp.Checked = true;
            mRepeat = Add(new CheckBox(), 80, 160, 80);
            mRepeat.Text = "Repeat";
            mBidirectional = Add(new CheckBox(), 170, 160, 120);
            mBidirectional.Text = "Bidirectional";

            AddButton("Start Sweep", 10, 195, OnStartSweep);
            AddButton("Start Profile", 140, 195, OnStartProfile);
            AddButton("Stop", 270, 195, OnStop);
            AddButton("Load Profile...", 10, 235, OnLoadProfile);
            AddButton("Save Profile...", 140, 235, OnSaveProfile);
            AddButton("Save Settings", 270, 235, OnSaveSettings);
        }

        /// <summary>
        /// Connects the device and fills the window from its settings.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            mTeldenex = new Teldenex();
            // Subscribe before Connect so status events raised while connecting are not missed.
            mTeldenex.OnTeldenexChanged += OnTeldenexChanged;
            mTeldenex.Connect();

            TeldenexState state = mTeldenex.TeldenexState;
            RFDeviceParameters parameters = state.RFDevParameters;
            // OnLoad runs after the window handle exists, so status events can already reach
            // ShowState.
            SetRange(mPhaseAngle, parameters.MinPhaseAngle, parameters.MaxPhaseAngle, state.PhaseAngle);
            SetRange(mSweepStart, parameters.MinPhaseAngle, parameters.MaxPhaseAngle, state.SweepStart);
            SetRange(mSweepEnd, parameters.MinPhaseAngle, parameters.MaxPhaseAngle, state.SweepEnd);
            // The step runs from the device's smallest step up to its largest angle.
            SetRange(mSweepStep, parameters.MinPhaseStep, parameters.MaxPhaseAngle, state.PhaseStep);
            // Set before hooking CheckedChanged, so showing the device's state does not send
            // SetRFOn back to it.
            mRFOn.Checked = state.RF_On;
            mRFOn.CheckedChanged += OnRFOnChanged;
            ShowState();
        }

        /// <summary>
        /// Releases the device.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Unsubscribe first so events raised while the device shuts down do not reach a
            // closing window.
            mTeldenex.OnTeldenexChanged -= OnTeldenexChanged;
            mTeldenex.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Sends the profile in a ProfileIO file to the device.
        /// </summary>
        internal void LoadProfile(string file)
        {
            ProfileIO profile = new ProfileIO();
            // Elements above the largest angle are clamped to it, and times are read in seconds
            // and kept in milliseconds. For example, "dwell=0.5" becomes 500 and an element of 400
            // becomes 360. The UInt32.MaxValue arguments leave the times unlimited.
            profile.ImportProfile(file, mTeldenex.TeldenexState.RFDevParameters.MaxPhaseAngle, UInt32.MaxValue, UInt32.MaxValue);
            mTeldenex.SetProfileDwellTime(profile.DwellTime);
            mTeldenex.SetProfileIdleTime(profile.IdleTime);
            // The length is sent as read, even above 50; the device keeps at most 50.
            mTeldenex.SetProfileLength(profile.ProfileLength);
            // At most 50 elements are sent. The cast truncates fractions, so 12.5 is sent as 12.
            for (UInt32 i = 0; i < profile.ProfileLength && i < 50; i++)
                mTeldenex.SetProfileElement(i, (UInt16)profile.Profile[i]);
        }

        /// <summary>
        /// Writes the device's profile to a ProfileIO file.
        /// </summary>
        internal void SaveProfile(string file)
        {
            // Each Get waits for its reply, which refreshes TeldenexState before it is read below.
            mTeldenex.GetProfileLength();
            mTeldenex.GetHWProfile();
            mTeldenex.GetProfileDwellTime();
            mTeldenex.GetProfileIdleTime();

            TeldenexState state = mTeldenex.TeldenexState;
            ProfileIO profile = new ProfileIO();
            profile.ProfileLength = state.ProfileLength;
            profile.DwellTime = state.ProfileDwell;
            profile.IdleTime = state.ProfileIdle;
            // Every element is copied, but ExportProfile writes only the first ProfileLength of
            // them.
            for (int i = 0; i < state.Profile.Length; i++)
                profile.Profile[i] = state.Profile[i];
            profile.ExportProfile(file);
        }

        /// <summary>
        /// Returns the control so callers can set more properties on it.
        /// </summary>
        private T Add<T>(T control, int x, int y, int width) where T : Control
        {
            control.Location = new Point(x, y);
            control.Width = width;
            this.Controls.Add(control);
            return control;
        }

        private void AddButton(string text, int x, int y, EventHandler click)
        {
            Button button = Add(new Button(), x, y, 120);
            button.Text = text;
            button.Click += click;
        }

        /// <summary>
        /// The range is set before the text, so the text is validated against the device's range.
        /// </summary>
        private static void SetRange(NumericEntryTextBox box, double min, double max, UInt32 value)
        {
            box.m_MinRange = min;
            box.m_MaxRange = max;
            box.Text = value.ToString();
        }

        /// <summary>
        /// Callers check IsValidated first. The cast truncates, so "45" gives 45.
        /// </summary>
        private static UInt32 Value(NumericEntryTextBox box)
        {
            return (UInt32)Double.Parse(box.Text);
        }

        private void OnTeldenexChanged(object sender, TeldenexChangedEventArgs e)
        {
            // Events come on the device's read thread; Connect and the Get calls wait on the
            // window's thread for replies that the read thread parses, so never Invoke.
            if (this.IsHandleCreated && !this.IsDisposed)
                this.BeginInvoke(new MethodInvoker(ShowState));
        }

        /// <summary>
        /// Runs only on the window's thread and reads the state the read thread keeps up to date.
        /// </summary>
        private void ShowState()
        {
            TeldenexState state = mTeldenex.TeldenexState;
            mDeviceLabel.Text = state.HaveDevice
                ? state.RFDevParameters.VnxModel + "   S/N " + state.RFDevParameters.VnxSerialNumber
                : "No device";
            mStatusLabel.Text = "Phase angle: " + state.PhaseAngle + " deg   Frame: " + state.FrameNumber;
            // The lamp shows neither on nor off while no device is attached.
            mRFIndicator.State = !state.HaveDevice ? OnOffState.Indeterminate
                : state.RF_On ? OnOffState.On : OnOffState.Off;
        }

        private void OnRFOnChanged(object sender, EventArgs e)
        {
            mTeldenex.SetRFOn(mRFOn.Checked);
            ShowState();
        }

        private void OnSetPhaseAngle(object sender, EventArgs e)
        {
            // An invalid entry sends nothing.
            if (mPhaseAngle.IsValidated)
                mTeldenex.SetPhaseAngle((UInt16)Value(mPhaseAngle));
        }

        /// <summary>
        /// Both sweeps and profiles use these options, so they are sent before either is started.
        /// </summary>
        private void SendSweepOptions()
        {
            mTeldenex.SetSweepDirection(mUp.Checked);
            mTeldenex.SetSweepMode(mRepeat.Checked);
            mTeldenex.SetBiDirMode(mBidirectional.Checked);
        }

        private void OnStartSweep(object sender, EventArgs e)
        {
            // Nothing is sent unless all three entries are valid.
            if (!mSweepStart.IsValidated || !mSweepEnd.IsValidated || !mSweepStep.IsValidated)
                return;
            mTeldenex.SetStartRamp(Value(mSweepStart));
            mTeldenex.SetEndRamp(Value(mSweepEnd));
            // AttenStep sets the phase step; the device reports it as PhaseStep.
            mTeldenex.SetAttenStep(Value(mSweepStep));
            SendSweepOptions();
            mTeldenex.StartSweep(true, 0);
        }

        private void OnStartProfile(object sender, EventArgs e)
        {
            SendSweepOptions();
            // Starts the profile already held in the device; no elements are sent here.
            mTeldenex.StartProfile(true, 0);
        }

        private void OnStop(object sender, EventArgs e)
        {
            // Stopping the sweep also leaves no profile active.
            mTeldenex.StartSweep(false, 0);
        }

        private void OnLoadProfile(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    LoadProfile(dialog.FileName);
            }
        }

        private void OnSaveProfile(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SaveProfile(dialog.FileName);
            }
        }

        private void OnSaveSettings(object sender, EventArgs e)
        {
            // Clears ParamsChanged in the status.
            mTeldenex.SaveSettings();
        }
    }
}
