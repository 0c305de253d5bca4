using System;
using System.Linq;

namespace FenriRix
{
    /// <summary>
    /// A public class that contains the current state of the Teldenex RF device.
    /// </summary>
    public class TeldenexState
    {
        /// <summary>
        /// True if a Teldenex RF device is currently plugged into the system.
        /// </summary>
        public bool HaveDevice;
        /// <summary>
        /// The model type of the attached device. Valid values are: 4672 (LPS-802), 4673 (LPS-123), 4674 (LPS-402), 4675 (LPS-202).
        /// </summary>
        public int DeviceType;
        /// <summary>
        /// True if the PLL is locked on the RF signal.
        /// </summary>
        public bool PLL_Locked;
        /// <summary>
        /// The current phase angle of the RF sine wave, this value is read back from the device hardware.
        /// Units are in degrees.
        /// </summary>
        public UInt32 PhaseAngle;
        /// <summary>
        /// The current RF frequency.
        /// </summary>
        public UInt32 Frequency;
        /// <summary>
        /// The current Dwell Time, units are in milliseconds.
        /// </summary>
        public UInt32 DwellTime;
        /// <summary>
        /// Secondary dwell time. This value is used for the negative phase angle stepping when in bi-directional mode.
        /// </summary>
        public UInt32 DwellTime2;
        /// <summary>
        /// The current Idle Time, durring which all phase angles are skipped. This value is only used in sweep mode
        /// and an Idle time of zero will simply sweep all steps at the dwell time. This value is the same for all modes, and is in 
        /// units of milliseconds.
        /// </summary>
        public UInt32 IdleTime;
        /// <summary>
        /// The current hold time, this value will force the device to stay at the phase angle of frame zero for this amount of time
        /// before starting the sweep. This value is only used in sweep mode, and is in units of milliseconds.
        /// </summary>
        public UInt32 HoldTime;
        /// <summary>
        /// The current sweep start phase angle, units are in degrees. The RF phase will start at this angle in 
        /// sweep mode when sweep direction is up. The range is 0 to 360.
        /// </summary>
        public UInt32 SweepStart;
        /// <summary>
        /// The current swewp stop phase angle, units are in degrees of phase.
        /// </summary>
        public UInt32 SweepEnd;
        /// <summary>
        /// The current phase step angle, units are in degrees of phase.
        /// </summary>
        public UInt32 PhaseStep;
        /// <summary>
        /// The current phase step angle, units are in degrees of phase. Only used in bi-directional mode.
        /// </summary>
        public UInt32 PhaseStep2;
        /// <summary>
        /// True if sweep direction is up.
        /// </summary>
        public bool SweepDirection;
        /// <summary>
        /// True if sweep is set to repeat in profile or sweep modes.
        /// </summary>
        public bool SweepRepeat;
        /// <summary>
        /// True if in bi-directional sweep mode.
        /// </summary>
        public bool SweepBidirectional;
        /// <summary>
        /// True if profile mode is currently active
        /// </summary>
        public bool ProfileActive;
        /// <summary>
        /// This member is for checking the state of a pending operation, this is not the 
        /// current sweep direction. This state is sent to the device by calling StartSweep.
        /// </summary>
        public bool SweepDirectionOut;
        /// <summary>
        /// This member is for checking the state of a pending operation, this is not the
        /// current sweep repeat state. This state is sent to the device by calling StartSweep.
        /// </summary>
        public bool SweepRepeatOut;
        /// <summary>
        /// This member is for checking the state of a pending operation, this is not the
        /// current bi-directional state. This state is sent to the device by calling StartSweep
        /// </summary>
        public bool SweepBidirectionalOut;
        /// <summary>
        /// This member is for checking the state of a pending operation, this is not the
        /// current profile state.
        /// </summary>
        public bool ProfileActiveOut;
        /// <summary>
        /// True if RF power if on.
        /// </summary>
        public bool RF_On;
        /// <summary>
        /// The current attenuation setting.
        /// </summary>
        public byte Attenuator;
        /// <summary>
        /// True if sweeping is active.
        /// </summary>
        public bool SweepActive;
        /// <summary>
        /// The current RF frame of the sweep, this member is only valid during sweeping or profiling.
        /// </summary>
        public UInt32 FrameNumber;
        /// <summary>
        /// True if the RF parameters have been changed but not saved. I you are changining saved settings, you
        /// should take care to save the settings after your batch of changes.
        /// </summary>
        public bool ParamsChanged;
        /// <summary>
        /// The current number of profile points.
        /// </summary>
        public UInt32 ProfileLength;
        /// <summary>
        /// The current dwell time during profile mode.
        /// </summary>
        public UInt32 ProfileDwell;
        /// <summary>
        /// The phase shift of the RF in degrees for each profile index.
        /// </summary>
        public UInt16[] Profile = new UInt16[50];
        /// <summary>
        /// The current idle time during profile mode.
        /// </summary>
        public UInt32 ProfileIdle;
        /// <summary>
        /// The current profile index for the devices current profile index.
        /// </summary>
        public UInt32 ProfileIndex;
        /// <summary>
        /// The current calibration table index, 0 is the first calibration table.
        /// </summary>
        public UInt32 CalTableIndex;
        /// <summary>
        /// The current calibration table row.
        /// </summary>
        public UInt32 CalTableRow;
        /// <summary>
        /// The current calibration table voltage of the specified voltage index for the device.
        /// </summary>
        public UInt32 CalTableVoltage;
        /// <summary>
        /// The current DAC voltage.
        /// </summary>
        public UInt32 DACVoltage;
        /// <summary>
        /// Returns a collection of all the various RF Device parameters.
        /// </summary>
        public RFDeviceParameters RFDevParameters = new RFDeviceParameters();
    }
}
