using System;
using System.IO;
using System.Threading; // for Mutex and AutoResetEvent
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Security.Permissions;


namespace FenriRix
{
    /// <summary>
    /// A class to provide programmatic control of a single LPS phase shifter device.
    /// </summary>
    public class Teldenex : IDisposable
    {

        /// <summary>
        /// These are the reply codes found in byte 1 of input reports. Replies to reads echo the
        /// command byte that was sent.
        /// </summary>
        public enum InputReport : byte
        {
            Frequency = 0x04,
            FStart = 0x06,
            FStop = 0x07,
            FStep = 0x08,
            Sweep = 0x09,
            RFMute = 0x0A,
            SavePar = 0x0C,
            Defaults = 0x0D,
            Status = 0x0E,
            MaxPwr = 0x1B,
            MinFreq = 0x20,
            MaxFreq = 0x21,
            SerNum = 0x1f,
            AStart = 0x30,
            AStop = 0x31,
            AStep = 0x32,
            ADwell = 0x33,
            AIdle = 0x36,
            ADwell2 = 0x37,
            AStep2 = 0x38,
            AHold = 0x39,
            AProfile = 0x3a,
            AProfileNum = 0x3b,
            AProfileDwell = 0x3c,
            AProfileIdle = 0x3d,
            PSPhaseDac = 0x51,
            PSPhaseAngle = 0x50,
            PSPhaseCalVal = 0x5F,
            PSStatus = 0x52,
        }

        // The vendor ID
        private const int VID = 0x041F;
        // The various product IDs.
        private const int PID1 = 0x1240;
        private const int PID2 = 0x1241;
        private const int PID3 = 0x1242;
        private const int PID4 = 0x1243;

        /// <summary>
        /// This event is fired when the state of the Teldenex device changes, such
        /// as the sweep frame numbers when profiling or sweeping.
        /// </summary>
        public event TeldenexChangedEventHandler OnTeldenexChanged;
        //////////////////////////////////////////
        // HID Constants
        //////////////////////////////////////////

        // OUTPUT report constants
        private const byte VNX_SET = 0x80;
        /// <summary>
        /// Output command bytes are the parameter code, ORed with VNX_SET (0x80) for writes. Reads
        /// send the bare code, and the reply carries the same code in byte 1.
        /// </summary>
        private const byte VNX_GET = 0x00;
        private const byte VNX_FREQUENCY = 0x04;
        private const byte VNX_FDWELL = 0x05;
        private const byte VNX_FSTART = 0x06;
        private const byte VNX_FSTOP = 0x07;
        private const byte VNX_FSTEP = 0x08;
        private const byte VNX_SWEEP = 0x09;
        private const byte VNX_RFMUTE = 0x0A;
        private const byte VNX_ATTEN = 0x0B;
        private const byte VNX_SAVEPAR = 0x0C;
        private const byte VNX_DEFAULTS = 0x0F;
        private const byte VNX_PWR = 0x0D;
        private const byte VNX_ASTART = 0x30;
        private const byte VNX_ASTOP = 0x31;
        private const byte VNX_ASTEP = 0x32;
        private const byte VNX_ADWELL = 0x33;
        private const byte VNX_MINATTEN = 0x34;
        private const byte VNX_MAXATTEN = 0x35;
        private const byte VNX_AIDLE = 0x36;
        private const byte VNX_ADWELL2 = 0x37;
        private const byte VNX_ASTEP2 = 0x38;
        private const byte VNX_AHOLD = 0x39;
        private const byte VNX_SETPROFILE = 0x3A;
        private const byte VNX_PROFILECOUNT = 0x3B;
        private const byte VNX_PROFILEDWELL = 0x3C;
        private const byte VNX_PROFILEIDLE = 0x3D;
        private const byte VNX_PHASEDAC = 0x51;
        private const byte VNX_PHASEANGLE = 0x50;
        private const byte VNX_PHASECAL = 0x5F;
        private const byte VNX_SAVEROW = 0x5E;
        private const byte VNX_PHSTATUS = 0x52;

        // Passwords for various functions
        private const byte VNX_SAVECAL = 0x1D;  // Save Calibration Data
        private const byte VNX_SAVESERNUM = 0x1E;	//	Save Serial Number
        private const byte VNX_SETSERNUM = 0x1F;	//	Set Serial Number
        private const byte VNX_SETCAL = 0x1A;	//	Set Calibration Data
        private const byte VNX_CALPWR = 0x1B;   //  Calibrate Output Power
        private const byte VNX_MINFREQUENCY = 0x20;
        private const byte VNX_MAXFREQUENCY = 0x21;
        private const int REPORT_LENGTH = 9;


        // bytes used to send reports to device

        // board communicates in multiples of nine bytes (first byte is report number)
        private byte[] mBuff = new byte[REPORT_LENGTH];

        // The SafeHandle means the system will clean up the handle if I forget.
        private SafeFileHandle mHandle;



        private FileStream mStream;

        /// <summary>
        /// Returns an object that encapsulates all the various parameters of an RF Device.
        /// </summary>
        public TeldenexState TeldenexState
        {
            get { return mTeldenexState; }
        }

        private TeldenexState mTeldenexState = new TeldenexState();

        // Signalled when a response is received from the device.
        private AutoResetEvent mReadDone = new AutoResetEvent(false);

        private bool mEnableVnxEvents;
        private bool mFoundDevice;
        /// <summary>
        /// This starts as true, so the element-19 rewrite runs until a serial-number reply turns it
        /// off.
        /// </summary>
        private bool mNeedProfileFix = true;

        /// <summary>
        /// User class instantiation.
        /// </summary>
        public Teldenex()
        {
        }

        /// <summary>
        /// Connect to a device with the stored VID and PID. This function will find our device and start the 
        /// input thread running.
        /// </summary>
        public void Connect()
        {
            bool found = false;


            // the next two functions from HIDImports.cs provide needed information
            Guid guidHID;

            // the device's GUID
            HIDImports.HidD_GetHidGuid(out guidHID);

            // the HardwareDeviceInfo contains information about all active devices found
            IntPtr hardwareDeviceInfo =
                    HIDImports.SetupDiGetClassDevs(ref guidHID, null, System.IntPtr.Zero,
                       HIDImports.DIGCF_DEVICEINTERFACE);

            HIDImports.SP_DEVICE_INTERFACE_DATA deviceInterfaceData;

            deviceInterfaceData = new HIDImports.SP_DEVICE_INTERFACE_DATA();
            uint i = 0;
            deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);


            for (; HIDImports.SetupDiEnumDeviceInterfaces(
                                 hardwareDeviceInfo, IntPtr.Zero, ref guidHID, i,
                                   ref deviceInterfaceData); i++)
            {
                HIDImports.SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfacedetailData;

                deviceInterfacedetailData = new HIDImports.SP_DEVICE_INTERFACE_DETAIL_DATA();

                // get the size of the detail struct so we can call the setup api
                uint size = 0;
                // This first call only reports the required buffer size. It is expected to fail,
                // so its return value is ignored.
                HIDImports.SetupDiGetDeviceInterfaceDetail(hardwareDeviceInfo, ref deviceInterfaceData,
                                                           IntPtr.Zero, 0, out size, IntPtr.Zero);

                // The detail struct's cbSize must be the fixed header size the SetupAPI expects: 8
                // on 64-bit processes and 5 on 32-bit. It is not the managed struct size.
                deviceInterfacedetailData.cbSize = (uint)((IntPtr.Size == 8) ? 8 : 5);

                if (HIDImports.SetupDiGetDeviceInterfaceDetail(hardwareDeviceInfo, ref deviceInterfaceData,
                    ref deviceInterfacedetailData,
                       size, out size, IntPtr.Zero))
                {

                    // open the device
                    mHandle = HIDImports.CreateFile(deviceInterfacedetailData.DevicePath,
                       FileAccess.ReadWrite,
                       FileShare.None,
                       IntPtr.Zero,
                       FileMode.Open,
                       HIDImports.EFileAttributes.Overlapped,
                       IntPtr.Zero);

                    if (!mHandle.IsInvalid)
                    {
                        // store device's attributes in deviceAttributes
                        HIDImports.HIDD_ATTRIBUTES deviceAttributes;
                        deviceAttributes = new HIDImports.HIDD_ATTRIBUTES();
                        deviceAttributes.Size = Marshal.SizeOf(deviceAttributes);

                        if (HIDImports.HidD_GetAttributes(mHandle.DangerousGetHandle(), ref deviceAttributes) == true)
                        {
                            // check for VID/PID match
                            if ((deviceAttributes.VendorID == VID && deviceAttributes.ProductID == PID1) ||
                                (deviceAttributes.VendorID == VID && deviceAttributes.ProductID == PID2) ||
                                (deviceAttributes.VendorID == VID && deviceAttributes.ProductID == PID3) ||
                                (deviceAttributes.VendorID == VID && deviceAttributes.ProductID == PID4))
                            {
                                found = true;
                                mTeldenexState.DeviceType = deviceAttributes.ProductID;
                                mFoundDevice = true;

                                // Make a new FileStream from our handle and start reading
                                mStream = new FileStream(mHandle, FileAccess.ReadWrite, REPORT_LENGTH, true);
                                BeginAsyncRead();

                                // A short wait is taken after the first read is queued, before the
                                // settings queries start.
                                System.Threading.Thread.Sleep(100);
                                mNeedProfileFix = true;
                                ReadCalibration();
                                ReadUserSettings();

                                mEnableVnxEvents = true;
                                mTeldenexState.HaveDevice = true;
                                break;
                            }
                            else // wasn't the right product
                                mHandle.Close();
                        }
                    }
                }
                else  // couldn't get detailed info
                {
                    HIDImports.SetupDiDestroyDeviceInfoList(hardwareDeviceInfo);
                    throw new Exception("SetupDiGetDeviceInterfaceDetail failed on index " + i);
                }
            }

            // if we got through all available devices without finding a match,
            // let the user know
            if (false == found)
            {
                mFoundDevice = false;
                mTeldenexState.HaveDevice = false;
                if (null != OnTeldenexChanged)
                {
                    OnTeldenexChanged(this, new TeldenexChangedEventArgs(mTeldenexState));
                }
            }


            // free up memory reserved by devinfoset
            HIDImports.SetupDiDestroyDeviceInfoList(hardwareDeviceInfo);
        }// end Connect

        /// <summary>
        /// Shut down the device.
        /// </summary>
        public void Disconnect()
        {
            // The flag is cleared first so that WriteReport stops using the stream before it is
            // closed.
            mFoundDevice = false;
            if (null != mStream)
                mStream.Close();

            if (null != mHandle)
                mHandle.Close();
        }
        #region HID stuff

        /// <summary>
        /// Method to begin an asynchronous read on the HID device.
        /// </summary>
        private void BeginAsyncRead()
        {


            // No new read is queued once the stream can no longer read, for example after
            // Disconnect has closed it.
            if (mStream.CanRead)
            {
                byte[] buff = new byte[REPORT_LENGTH];

                // this FileStream is running asynchronously
                mStream.BeginRead(buff, 0, REPORT_LENGTH,
                   new AsyncCallback(OnReadData), buff);
            }
        }

        /// <summary>
        /// Method to retrieve the data once it has been read.
        /// </summary>
        /// <param name="ar"></param>
        private void OnReadData(IAsyncResult ar)
        {
            byte[] buff = (byte[])ar.AsyncState;

            try
            {
                mStream.EndRead(ar);
                BeginAsyncRead();

                // A fresh read is started before parsing, so no report is lost while event
                // handlers run on this callback thread.
                if (ParseInput(buff) == true)
                {
                    if ((null != OnTeldenexChanged) && mEnableVnxEvents == true)
                    {
                        OnTeldenexChanged(this, new TeldenexChangedEventArgs(mTeldenexState));
                    }
                }

            }
            catch (OperationCanceledException)
            {
                // The thread was cancelled, just finish
            }
            catch (IOException)
            {
                // Device got disconnected.

                mFoundDevice = false;
                mTeldenexState.HaveDevice = false;
                if (null != OnTeldenexChanged)
                {
                    OnTeldenexChanged(this, new TeldenexChangedEventArgs(mTeldenexState));
                }
            }

        }

        /// <summary>
        /// Method for parsing responses received from the device.
        /// </summary>
        /// <remarks>
        /// Current return label is defined as a byte object.
        /// </remarks>
        /// <param name="buff"></param>
        /// <returns></returns>
        private bool ParseInput(byte[] buff)
        {
            int current;
            bool returnValue = true;

            InputReport currentReport;
            // Get the return label:
            currentReport = (InputReport)buff[1];
            UInt64 serialNumber;

            switch (currentReport)
            {
                case InputReport.PSStatus:
                    {
                        mTeldenexState.FrameNumber = ReportToDword(buff);
                        // The low 11 bits of the first dword hold the frame number, so it ranges
                        // from 0 to 2047.
                        mTeldenexState.FrameNumber &= 0x7FF;

                        // The phase angle is the little-endian 16-bit value in bytes 6..7. Byte 8
                        // holds the status flags decoded below.
                        current = buff[6] + 0x100 * buff[7];
                        mTeldenexState.PhaseAngle = (UInt32)current;

                        current = buff[8] & 0x08;
                        if (current != 0)
                            mTeldenexState.RF_On = true;
                        else
                            mTeldenexState.RF_On = false;

                        // The flag's meaning is inverted: a set 0x04 bit means the sweep direction
                        // is down. StartSweep encodes direction the same way.
                        current = buff[8] & 0x04;
                        if (current != 0)
                            mTeldenexState.SweepDirection = false;
                        else
                            mTeldenexState.SweepDirection = true;

                        current = buff[8] & 0x02;
                        if (current != 0)
                            mTeldenexState.SweepRepeat = true;
                        else
                            mTeldenexState.SweepRepeat = false;

                        current = buff[8] & 0x40;
                        if (current != 0)
                            mTeldenexState.ParamsChanged = true;
                        else
                            mTeldenexState.ParamsChanged = false;

                        // The sweep counts as active when either of the two low mode bits is set.
                        // Bit 0x02 also doubles as the repeat flag above.
                        current = buff[8] & 0x03;
                        if (current != 0)
                            mTeldenexState.SweepActive = true;
                        else
                            mTeldenexState.SweepActive = false;

                        current = buff[8] & 0x80;
                        if (current != 0)
                            mTeldenexState.ProfileActive = true;
                        else
                            mTeldenexState.ProfileActive = false;

                        current = buff[8] & 0x10;
                        if (current != 0)
                            mTeldenexState.SweepBidirectional = true;
                        else
                            mTeldenexState.SweepBidirectional = false;

                        // Byte 5 carries the current profile index, which is clamped to 49 to
                        // match the 50-entry table.
                        mTeldenexState.ProfileIndex = buff[5];
                        if (mTeldenexState.ProfileIndex > 49)
                            mTeldenexState.ProfileIndex = 49;
                        break;
                    }
                case InputReport.RFMute:
                    {
                        current = buff[3];
                        if (current == 0)
                            mTeldenexState.RF_On = false;
                        else
                            mTeldenexState.RF_On = true;
                        // Every awaited reply signals mReadDone, releasing the Get call that is
                        // waiting. PSStatus reports do not signal it, because they are
                        // unsolicited.
                        mReadDone.Set();
                        break;
                    }
                case InputReport.SerNum:
                    {
                        serialNumber = ReportToDword(buff);
                        mTeldenexState.RFDevParameters.VnxSerialNumber = serialNumber.ToString();
                        mReadDone.Set();
                        // The serial number decides whether the element-19 rewrite runs: serial
                        // numbers above 8400 turn it off, and all others turn it on. Until this
                        // reply arrives, Connect leaves it turned on.
                        if (serialNumber > 8400)
                            mNeedProfileFix = false;
                        else
                            mNeedProfileFix = true;
                        break;
                    }
                case InputReport.AStart:
                    {
                        mTeldenexState.SweepStart = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AStop:
                    {

                        mTeldenexState.SweepEnd = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AStep:
                    {
                        mTeldenexState.PhaseStep = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AStep2:
                    {
                        mTeldenexState.PhaseStep2 = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.ADwell:
                    {
                        mTeldenexState.DwellTime = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.ADwell2:
                    {
                        mTeldenexState.DwellTime2 = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AIdle:
                    {
                        mTeldenexState.IdleTime = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AHold:
                    {
                        mTeldenexState.HoldTime = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AProfileNum:
                    {
                        mTeldenexState.ProfileLength = ReportToDword(buff);
                        // Only the low byte of the reply is kept as the profile length.
                        mTeldenexState.ProfileLength &= 0xFF;
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AProfile:
                    {
                        current = buff[7];
                        // A reply index outside 0..49 is stored into slot 49 so the write stays
                        // inside the 50-element array.
                        if (current > 49 || current < 0)
                            current = 49;
                        mTeldenexState.Profile[current] = (UInt16)ReportToWord(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AProfileDwell:
                    {

                        mTeldenexState.ProfileDwell = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.AProfileIdle:
                    {
                        mTeldenexState.ProfileIdle = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                case InputReport.Frequency:
                    {
                        mTeldenexState.Frequency = ReportToDword(buff);
                        mReadDone.Set();
                        break;
                    }
                default:
                    returnValue = false;
                    break;

            }

            return returnValue;
        }
        #endregion HID stuff

        private void ReadCalibration()
        {
            // Events are held back while the initial settings are read, so subscribers do not get
            // one event per reply. The flag is set again at the end.
            mEnableVnxEvents = false;
            Thread.Sleep(100);
            // Clear the profile
            for (UInt32 i = 0; i < 50; i++)
                mTeldenexState.Profile[i] = 0;
            // The cached element 19 is fetched before any ProtectProfile call can write it back.
            // Otherwise the zero just stored by the clearing loop would be pushed to the device.
            GetProfileElement(19);

            GetProfileElement(19);
            switch (mTeldenexState.DeviceType)
            {
                case PID1:
                    {
                        mTeldenexState.RFDevParameters.MinimumFrequency = 40000;
                        mTeldenexState.RFDevParameters.MaximumFrequency = 80000;
                        mTeldenexState.RFDevParameters.MinPhaseStep = 1;
                        mTeldenexState.RFDevParameters.MinPhaseAngle = 0;
                        mTeldenexState.RFDevParameters.MaxPhaseAngle = 360;
                        mTeldenexState.RFDevParameters.VnxModel = "LPS-802";
                        // ReadVnxModel is sent twice. If a reply never comes, the serial number
                        // and the mNeedProfileFix decision keep their previous values.
                        ReadVnxModel();
                        ReadVnxModel();
                        break;
                    }
                case PID2:
                    {
                        mTeldenexState.RFDevParameters.MinimumFrequency = 80000;
                        mTeldenexState.RFDevParameters.MaximumFrequency = 120000;
                        mTeldenexState.RFDevParameters.MinPhaseStep = 1;
                        mTeldenexState.RFDevParameters.MinPhaseAngle = 0;
                        mTeldenexState.RFDevParameters.MaxPhaseAngle = 360;
                        mTeldenexState.RFDevParameters.VnxModel = "LPS-123";
                        ReadVnxModel();
                        ReadVnxModel();
                        break;
                    }
                case PID3:
                    {
                        mTeldenexState.RFDevParameters.MinimumFrequency = 20000;
                        mTeldenexState.RFDevParameters.MaximumFrequency = 40000;
                        mTeldenexState.RFDevParameters.MinPhaseStep = 1;
                        mTeldenexState.RFDevParameters.MinPhaseAngle = 0;
                        mTeldenexState.RFDevParameters.MaxPhaseAngle = 360;
                        mTeldenexState.RFDevParameters.VnxModel = "LPS-402";
                        ReadVnxModel();
                        ReadVnxModel();
                        break;
                    }
                case PID4:
                    {
                        mTeldenexState.RFDevParameters.MinimumFrequency = 10000;
                        mTeldenexState.RFDevParameters.MaximumFrequency = 20000;
                        mTeldenexState.RFDevParameters.MinPhaseStep = 1;
                        mTeldenexState.RFDevParameters.MinPhaseAngle = 0;
                        mTeldenexState.RFDevParameters.MaxPhaseAngle = 360;
                        mTeldenexState.RFDevParameters.VnxModel = "LPS-202";
                        ReadVnxModel();
                        ReadVnxModel();
                        break;
                    }

                default:
                    {
                        mTeldenexState.RFDevParameters.MinimumFrequency = 0;
                        mTeldenexState.RFDevParameters.MaximumFrequency = 0;
                        mTeldenexState.Frequency = 0;
                        mTeldenexState.RFDevParameters.MinPhaseStep = 1;
                        mTeldenexState.RFDevParameters.MinPhaseAngle = 0;
                        mTeldenexState.RFDevParameters.MaxPhaseAngle = 360;
                        mTeldenexState.RFDevParameters.VnxModel = "Unknown";
                        break;
                    }
            }
            mEnableVnxEvents = true;
        }//end ReadCalibration

        /// <summary>
        /// Retrieve the current RF Device parameters.
        /// </summary>
        private void ReadUserSettings()
        {
            // Same rule as in ReadCalibration: events are turned off during the batch of reads and
            // turned on again afterwards.
            mEnableVnxEvents = false;
            // The profile length must be read before GetHWProfile, because that loop uses
            // ProfileLength to decide how many elements to fetch.
            GetProfileLength();
            GetHWProfile();
            GetProfileDwellTime();
            GetProfileIdleTime();
            GetFrequency();
            GetDwellTime();
            GetIdleTime();
            GetDwellTime2();
            GetHoldTime();
            GetStartRamp();
            GetEndRamp();
            GetPhaseStep();
            mEnableVnxEvents = true;
        }//end ReadUserSettings


        public void GetHWProfile()
        {
            UInt32 i;
            // The loop bound is capped at 100, but GetProfileElement clamps each index to 49. So
            // for lengths above 50, index 49 is requested again for every extra step.
            if (mTeldenexState.ProfileLength > 100)
                mTeldenexState.ProfileLength = 100;
            for (i = 0; i < mTeldenexState.ProfileLength; i++)
                GetProfileElement(i);
        }

        /// <summary>
        /// When mNeedProfileFix is set, writes the cached profile element 19 back to the device.
        /// Nearly every Get and Set call ends with this, so the device's element 19 is reasserted
        /// from the cached Profile array after each transfer. Profile[19] must therefore hold the
        /// right value before the first such call, which is why ReadCalibration fetches it first.
        /// </summary>
        private void ProtectProfile()
        {
            if (mNeedProfileFix)
                SetProfileElement(19, mTeldenexState.Profile[19]);
        }

        #region Get Functions


        /// <summary>
        /// Read back information on the current HD Hardware.
        /// </summary>
        public void ReadVnxModel()
        {

            ClearReport();
            mBuff[1] = (byte)InputReport.SerNum;
            WriteReport();
            // Each Get waits up to 2.5 seconds for a reply. On a timeout it carries on, leaving
            // the cached state field unchanged.
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Set the RF frequency of the device.
        /// </summary>
        /// <param name="frequency"></param>
        public void SetFrequency(UInt32 frequency)
        {
            ClearReport();
            mBuff[0] = 0;
            mBuff[1] = VNX_SET | VNX_FREQUENCY;
            DwordToReport(frequency);
            WriteReport();
            ProtectProfile();
        }


        /// <summary>
        /// Gets the fFrequency from the device and fills out mTeldenexState for
        /// the calling application.
        /// </summary>
        public void GetFrequency()
        {
            ClearReport();
            mBuff[1] = VNX_FREQUENCY;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }


        /// <summary>
        /// Retrieve the current start ramp phase angle.
        /// </summary>
        public void GetStartRamp()
        {
            ClearReport();
            mBuff[1] = VNX_ASTART;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the current end ramp phase angle.
        /// </summary>
        public void GetEndRamp()
        {
            ClearReport();
            mBuff[1] = VNX_ASTOP;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }


        /// <summary>
        /// Retrieve the current dwell time.
        /// </summary>
        public void GetDwellTime()
        {
            ClearReport();
            mBuff[1] = VNX_ADWELL;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the current negative angle dwell time.
        /// </summary>
        public void GetDwellTime2()
        {
            ClearReport();
            mBuff[1] = VNX_ADWELL2;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }


        /// <summary>
        /// Retrieve the current idle time.
        /// </summary>
        public void GetIdleTime()
        {
            ClearReport();
            mBuff[1] = VNX_AIDLE;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the current hold time.
        /// </summary>
        public void GetHoldTime()
        {
            ClearReport();
            mBuff[1] = VNX_AHOLD;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the current phase step.
        /// </summary>
        public void GetPhaseStep()
        {
            ClearReport();
            mBuff[1] = VNX_ASTEP;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the current negative phase step.
        /// </summary>
        public void GetPhaseStep2()
        {
            ClearReport();
            mBuff[1] = VNX_ASTEP2;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }



        /// <summary>
        /// Method to fetch a selected profile element.
        /// </summary>
        /// <param name="index"></param>
        public void GetProfileElement(UInt32 index)
        {
            // The device profile and the cached array both hold 50 entries, indices 0..49. Larger
            // indices are clamped rather than rejected.
            if (index > 49)
                index = 49;
            ClearReport();
            mBuff[1] = VNX_SETPROFILE;
            // Byte 2 is the payload length. For a profile read, the element index travels in byte
            // 7, and the reply carries it back in the same byte so ParseInput knows where to store
            // it.
            mBuff[2] = 0x2;

            mBuff[7] = (byte)(index & 0xFF);
            WriteReport();

            mReadDone.WaitOne(2500, false);
        }

        /// <summary>
        /// Retrieve the dwell time for the profile table.
        /// </summary>
        public void GetProfileDwellTime()
        {
            ClearReport();
            mBuff[1] = VNX_PROFILEDWELL;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the idle time for the profile table.
        /// </summary>
        public void GetProfileIdleTime()
        {
            ClearReport();
            mBuff[1] = VNX_PROFILEIDLE;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the Profile length.
        /// </summary>
        public void GetProfileLength()
        {
            ClearReport();
            mBuff[1] = VNX_PROFILECOUNT;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the current desired state of the RF output.
        /// </summary>
        public void GetRF_On()
        {
            ClearReport();
            mBuff[1] = VNX_RFMUTE;
            WriteReport();
            mReadDone.WaitOne(2500, false);
        }


        /// <summary>
        /// Retrieve the maximum power the device can handle.
        /// </summary>
        public void GetMaxPwr()
        {
            ClearReport();
            mBuff[1] = (byte)InputReport.MaxPwr;
            WriteReport();
            mReadDone.WaitOne(2500, false);
        }

        /// <summary>
        /// Retrieve the maximum frequency the device can handle.
        /// </summary>
        public void GetMaxFreq()
        {
            ClearReport();
            mBuff[1] = VNX_MAXFREQUENCY;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve the minimnum frequency the device can handle.
        /// </summary>
        public void GetMinFreq()
        {
            ClearReport();
            mBuff[1] = VNX_MINFREQUENCY;
            WriteReport();
            mReadDone.WaitOne(2500, false);
            ProtectProfile();
        }

        /// <summary>
        /// Retrieve an element of the DAC voltage for the currently selected calibration table.
        /// </summary>
        /// <param name="index"></param>
        public void GetCalTableElement(UInt32 index)
        {
            // Not used for these devices
        }

        #endregion Get functions

        #region Set Functions


        /// <summary>
        /// Set the RF sweep start phase angle.
        /// </summary>
        /// <param name="startramp"></param>
        public void SetStartRamp(UInt32 startramp)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_ASTART;
            DwordToReport(startramp);
            WriteReport();
            ProtectProfile();
        }


        /// <summary>
        /// Set the RF sweep end phase angle.
        /// </summary>
        /// <param name="endramp"></param>
        public void SetEndRamp(UInt32 endramp)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_ASTOP;
            DwordToReport(endramp);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the RF phase step.
        /// </summary>
        /// <param name="attenstep"></param>
        public void SetAttenStep(UInt32 attenstep)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_ASTEP;
            DwordToReport(attenstep);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the RF negative phase step.
        /// </summary>
        /// <param name="attenstep"></param>
        public void SetAttenStep2(UInt32 attenstep)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_ASTEP2;
            DwordToReport(attenstep);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the RF dwell time.
        /// </summary>
        /// <param name="dwelltime"></param>
        public void SetDwellTime(UInt32 dwelltime)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_ADWELL;
            DwordToReport(dwelltime);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the negative angle dwell time.
        /// </summary>
        /// <param name="dwelltime"></param>
        public void SetDwellTime2(UInt32 dwelltime)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_ADWELL2;
            DwordToReport(dwelltime);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the RF idle time.
        /// </summary>
        /// <param name="idletime"></param>
        public void SetIdleTime(UInt32 idletime)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_AIDLE;
            DwordToReport(idletime);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the RF hold time at the initial phase angle for sweeping.
        /// </summary>
        /// <param name="holdtime"></param>
        public void SetHoldTime(UInt32 holdtime)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_AHOLD;
            DwordToReport(holdtime);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        ///Set the number of points that are used in profiling
        /// </summary>
        /// <param name="profilelength"></param>
        public void SetProfileLength(UInt32 profilelength)
        {
            // Lengths above 50 are clamped to the 50-entry table. The value goes out as a single
            // byte with a payload length of 1.
            if (profilelength > 50)
                profilelength = 50;
            ClearReport();
            mBuff[1] = VNX_SET | VNX_PROFILECOUNT;
            mBuff[2] = 1;
            mBuff[3] = (byte)(profilelength & 0xFF);
            WriteReport();
        }

        /// <summary>
        /// Set an element of the RF profile.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="phaseangle"></param>
        public void SetProfileElement(UInt32 index, UInt16 phaseangle)
        {
            if (index > 49)
                index = 49;
            ClearReport();

            mBuff[1] = VNX_SET | VNX_SETPROFILE;

            // A profile write uses a 6-byte payload: the little-endian angle in bytes 3..4, and
            // the element index in byte 7.
            mBuff[2] = 6;
            mBuff[3] = (byte)(phaseangle & 0xFF);
            mBuff[4] = (byte)((phaseangle >> 8) & 0xFF);
            mBuff[7] = (byte)(index & 0xFF);
            WriteReport();
            // Keeps the cache in step, so ProtectProfile writes back this value.
            mTeldenexState.Profile[index] = phaseangle;
        }

        /// <summary>
        /// Set the RF profile dwell time.
        /// </summary>
        /// <param name="dwelltime"></param>
        public void SetProfileDwellTime(UInt32 dwelltime)
        {
            ClearReport();

            mBuff[1] = VNX_SET | VNX_PROFILEDWELL;
            DwordToReport(dwelltime);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the idle time for the RF profile.
        /// </summary>
        /// <param name="idletime"></param>
        public void SetProfileIdleTime(UInt32 idletime)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_PROFILEIDLE;
            DwordToReport(idletime);
            WriteReport();
            ProtectProfile();
        }

        /// <summary>
        /// Set the phase angle of the RF output. If sweeping or profling is turned on, this call will have no effect
        /// on the device, this is the only way to set the device to an arbitrary phase angle.
        /// </summary>
        /// <param name="phaseangle"></param>
        public void SetPhaseAngle(UInt16 phaseangle)
        {
            ClearReport();

            mBuff[1] = VNX_SET | VNX_PHASEANGLE;
            // The angle is sent as a 2-byte little-endian payload. No range check is applied here.
            mBuff[2] = 0x2;
            mBuff[3] = (byte)(phaseangle & 0xFF);
            mBuff[4] = (byte)((phaseangle >> 8) & 0xFF);
            WriteReport();
        }

        /// <summary>
        /// Set the current DAC value. This function is only good for testing and calibration.
        /// If sweep or profile is enabled, this call has no affect.
        /// </summary>
        /// <param name="dacvalue"></param>
        public void SetPhaseDAC(UInt16 dacvalue)
        {
            // Not used for these devices
        }

        /// <summary>
        /// Set an element of the DAC voltage for the currently selected calibration table.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="dacvalue"></param>
        public void SetCalTableElement(UInt32 index, UInt16 dacvalue)
        {
            // Not used for these devices
        }

        /// <summary>
        /// Turn the attached RF device on or off.
        /// </summary>
        /// <param name="on"></param>
        public void SetRFOn(bool on)
        {
            // The cached state is updated right away, without waiting for the device. A later
            // status report overwrites it with the device's actual state.
            mTeldenexState.RF_On = on;

            ClearReport();
            mBuff[1] = VNX_SET | VNX_RFMUTE;
            mBuff[2] = 0x01;
            mBuff[3] = (byte)(on ? 1 : 0);
            WriteReport();
        }

        /// <summary>
        /// Set the initial direction for sweeping.
        /// </summary>
        /// <param name="up"></param>
        public void SetSweepDirection(bool up)
        {
            // These setters only store the pending value. Nothing reaches the device until
            // StartSweep or StartProfile is called.
            mTeldenexState.SweepDirectionOut = up;
        }

        /// <summary>
        /// Set repeat mode for sweeping.
        /// </summary>
        /// <param name="mode"></param>
        public void SetSweepMode(bool mode)
        {
            mTeldenexState.SweepRepeatOut = mode;
        }

        /// <summary>
        /// Set Bi-direction mode, this only applys in sweeping, for bi-directional profiling,
        /// the device automatically assumes bi-directional operation.
        /// </summary>
        /// <param name="mode"></param>
        public void SetBiDirMode(bool mode)
        {
            mTeldenexState.SweepBidirectionalOut = mode;
        }

        /// <summary>
        /// Begin a phase sweep.
        /// </summary>
        /// <param name="go"></param>
        /// <param name="startframe"></param>
        public void StartSweep(bool go, UInt32 startframe)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_SWEEP;
            mBuff[2] = 3;
            if (go)
            {
                // The mode byte holds 0x01 for a single sweep or 0x02 for a repeating one. Bit
                // 0x04 means down, and bit 0x10 means bidirectional. A value of 0 stops the sweep.
                mBuff[3] = (byte)(mTeldenexState.SweepRepeatOut ? (0x2) : 0x01);
                if (mTeldenexState.SweepDirectionOut == false)
                    mBuff[3] |= 0x04;
                if (mTeldenexState.SweepBidirectionalOut == true)
                    mBuff[3] |= 0x10;
            }
            else
                mBuff[3] = 0;

            // The start frame is sent as 16 bits in bytes 4..5. Only bits 0..15 are sent, and a
            // start frame of 0 leaves both bytes cleared.
            if (startframe != 0)
            {
                mBuff[4] = (byte)(startframe & 0xFF);
                mBuff[5] = (byte)((startframe & 0xFF00) >> 8);
            }

            WriteReport();
        }

        /// <summary>
        /// Start profiling.
        /// </summary>
        /// <param name="go"></param>
        /// <param name="startframe"></param>
        public void StartProfile(bool go, UInt32 startframe)
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_SWEEP;
            mBuff[2] = 3;
            if (go)
            {
                // Bit 0x80 selects profile mode. The other bits follow StartSweep's encoding of
                // repeat, direction and bidirectional mode.
                mBuff[3] = 0x80;
                mBuff[3] |= (byte)(mTeldenexState.SweepRepeatOut ? (0x2) : 0x01);
                if (mTeldenexState.SweepDirectionOut == false)
                    mBuff[3] |= 0x04;
                if (mTeldenexState.SweepBidirectionalOut == true)
                    mBuff[3] |= 0x10;
            }
            else
                mBuff[3] = 0;

            if (startframe != 0)
            {
                mBuff[4] = (byte)(startframe & 0xFF);
                mBuff[5] = (byte)((startframe & 0xFF00) >> 8);
            }

            WriteReport();
        }


        /// <summary>
        /// Store parameters in NV RAM. This preserves settings between uses.
        /// </summary>
        public void SaveSettings()
        {
            ClearReport();
            mBuff[1] = VNX_SET | VNX_SAVEPAR;
            // The save command carries a fixed 3-byte payload of ASCII characters in bytes 3..5.
            mBuff[2] = 0x03;
            mBuff[3] = (byte)'B';
            mBuff[4] = (byte)'U';
            mBuff[5] = (byte)'1';
            WriteReport();
        }


        /// <summary>
        /// Set attached RF device to a desired serial number.
        /// </summary>
        /// <param name="sernum"></param>
        public void SetSerialNumber(UInt32 sernum)
        {

        }

        /// <summary>
        /// Save factory RF Device value settings (phase shifter calibration). 
        /// </summary>
        public void SaveFactorySettings()
        {
        }


        /// <summary>
        /// Save a calibration table row.
        /// </summary>
        /// <param name="row"></param>
        public void SaveCalTableRow(UInt32 row)
        {
        }
        #endregion Set functions

        private void ClearReport()
        {
            // Clear our output report buffer, and any reply signal left by a read that timed out.
            Array.Clear(mBuff, 0, REPORT_LENGTH);
            mReadDone.Reset();
        }

        /// <summary>
        /// Writes a 4-byte little-endian payload into bytes 3..6 and sets byte 2, the payload
        /// length, to 4. Callers must call ClearReport and set the command byte first. Example: 360
        /// (0x168) is written as 0x68 0x01 0x00 0x00.
        /// </summary>
        private void DwordToReport(UInt32 data)
        {
            mBuff[2] = 0x04;
            mBuff[3] = (byte)(data & 0xFF);
            mBuff[4] = (byte)((data & 0xFF00) >> 8);
            mBuff[5] = (byte)((data & 0xFF0000) >> 16);
            mBuff[6] = (byte)((data & 0xFF000000) >> 24);
        }
        /// <summary>
        /// Assembles a little-endian 32-bit value from payload bytes 3..6 of a received report.
        /// Example: bytes 3..6 = 0x68 0x01 0x00 0x00 give 0x168 = 360.
        /// </summary>
        private UInt32 ReportToDword(byte[] buff)
        {
            UInt32 uiTemp2 = buff[3];
            uiTemp2 &= 0xFF;
            UInt32 uiTemp3 = buff[4];
            uiTemp3 &= 0xFF;
            uiTemp3 = uiTemp3 << 8;
            UInt32 uiTemp4 = buff[5];
            uiTemp4 &= 0xFF;
            uiTemp4 = uiTemp4 << 16;
            UInt32 uiTemp5 = buff[6];
            uiTemp5 &= 0xFF;
            uiTemp5 = uiTemp5 << 24;

            return uiTemp2 | uiTemp3 | uiTemp4 | uiTemp5;
        }



        /// <summary>
        /// Assembles a little-endian 16-bit value from payload bytes 3 and 4 only, returned widened
        /// to 32 bits.
        /// </summary>
        private UInt32 ReportToWord(byte[] buff)
        {
            UInt32 uiTemp2 = buff[3];
            uiTemp2 &= 0xFF;
            UInt32 uiTemp3 = buff[4];
            uiTemp3 &= 0xFF;
            uiTemp3 = uiTemp3 << 8;

            return uiTemp2 | uiTemp3;
        }



        #region Write & read functions

        private void WriteReport()
        {
            // Writes are silently dropped when no device is connected or after a disconnect.
            if (mFoundDevice == true)
            {
                mStream.Write(mBuff, 0, REPORT_LENGTH);
                // A 1 ms pause is taken after each report, so back-to-back commands are not sent
                // to the device with no gap.
                System.Threading.Thread.Sleep(1);
            }


        }

        #endregion write & read functions

        //#####################################
        //##### Implement IDisposable
        //#####################################

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // If we're being called because of an explicit call to dispose then dispose.

            if (disposing == true)
            {
                Disconnect();
            }
        }
        #endregion // IDisposable

    }//end of class
}//end of namespace
