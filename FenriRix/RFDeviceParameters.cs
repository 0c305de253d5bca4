using System;

namespace FenriRix
{
    /// <summary>
    /// The fixed parameters of the attached RF device's model, and its serial number.
    /// </summary>
    public class RFDeviceParameters
    {
        /// <summary>
        /// The lowest RF frequency the model works at.
        /// </summary>
        public UInt32 MinimumFrequency;
        /// <summary>
        /// The highest RF frequency the model works at.
        /// </summary>
        public UInt32 MaximumFrequency;
        /// <summary>
        /// The smallest phase step, in degrees.
        /// </summary>
        public UInt32 MinPhaseStep;
        /// <summary>
        /// The lowest phase angle, in degrees.
        /// </summary>
        public UInt32 MinPhaseAngle;
        /// <summary>
        /// The highest phase angle, in degrees.
        /// </summary>
        public UInt32 MaxPhaseAngle;
        /// <summary>
        /// The model name, e.g. "LPS-802".
        /// </summary>
        public string VnxModel;
        /// <summary>
        /// The serial number read from the device.
        /// </summary>
        public string VnxSerialNumber;
    }
}
