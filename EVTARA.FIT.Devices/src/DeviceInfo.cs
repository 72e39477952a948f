using System;

namespace EVTARA.FIT.Devices
{
    /// <summary>
    /// Holds device specific information.
    /// </summary>
    [Serializable]
    public class DeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Parameterless constructor, with all properties left null.
        /// </summary>
        public DeviceInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInfo"/> class.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <exception cref="System.ArgumentNullException">If <paramref name="other"/> is <c>null</c>.</exception>
        public DeviceInfo(IDeviceInfo other)
        {
            if(other == null)
            {
                throw new ArgumentNullException("other");
            }

            // A shallow copy: the Version reference is shared with the source, and it is
            // immutable.
            Model = other.Model;
            SerialNumber = other.SerialNumber;
            FirmwareVersion = other.FirmwareVersion;
            CalibrationDate = other.CalibrationDate;
        }
        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Gets or sets the calibration date.
        /// </summary>
        /// <value>The calibration date.</value>
        public DateTime? CalibrationDate { get; set; }

        /// <summary>
        /// Gets or sets the firmware version.
        /// </summary>
        /// <value>The firmware version.</value>
        public Version FirmwareVersion { get; set; }
    }
}
