/*
 * Plain data types used by the board classes: two structs of board description fields and several
 * enums whose members are bit flags. SPMI uses SpmiFreqMode both to test the board's capability
 * mask and to cast the board's mode integer.
 */
namespace Fenbeno.RTBBLib
{
    public struct BridgeboardInfo
    {
        public string VendorName;
        public string ControllerName;
        public string LibraryName;
        public string LibraryPath;
        public string FirmwareInfo;
        public string DevicePath;
        public string BoardName;
        public int IndexOfDevice;
        public int VID;
        public int PID;
        public int Capability;
        public int GPIOBitsType;
        public int GPIOPinCount;
        public int I2CCount;
        public int SPICount;
        public int UARTCount;
        public int PWMCount;
        public int GSOWCount;
        public int GSMWCount;
        public uint SerialNumber;
    }
    public struct IsoboardInfo
    {
        public string VendorName;
        public string ControllerName;
        public string LibraryName;
        public string LibraryPath;
        public string DevicePath;
        public string BoardName;
        public string FirmwareName;
        public int FirmwareVersion;
        public int IndexOfDevice;
        public int VID;
        public int PID;
        public uint SerialNumber;
    }
    /// <summary>
    /// Each value is a single bit, so SPMI.FreqModes can test a capability mask with &amp;. Custom
    /// is bit 7 (128), which the FreqKHz setter sends.
    /// </summary>
    public enum SpmiFreqMode
    {
        Safe = 1 << 0,
        HS = 1 << 1,
        LS = 1 << 2,
        Custom = 1 << 7,
    }
    public enum I3CFrequencyMode
    {
        SDR = 1 << 0,
        Customize = 1 << 7,
    }
    internal enum I2CAbnormalFrequency
    {
        Fast = 1 << 0,
        Std = 1 << 1,
    }
    public enum GSBaseClkMode
    {
        LessEqual = 1 << 0,
        AboveEqual = 1 << 1,
        /// <summary>
        /// Closest is 3, which equals the two flags above combined (1 | 2).
        /// </summary>
        Closest = 3,
    }
}
