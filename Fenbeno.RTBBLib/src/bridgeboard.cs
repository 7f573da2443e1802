/*
 * Wraps one board handle and builds, during construction, the per-interface objects that
 * applications reach through it. Both constructors set the handle and board info, then call Init,
 * which subscribes to the handle's Detached event and fills the I2C, SPI, SPMI, I3C, Sideband and
 * SMBus lists. I2C and SPI counts come from the board info; the SPMI, I3C and SMBus counts come
 * from the handle. GPIO, CFW, GSOW, GSMW, BATCHCMD, IOConfig and I2CAbnormal are single objects,
 * each given a back-reference to this board. The public constants give capability bit flags and
 * negative status codes.
 */
using System;
using System.Collections.Generic;
using Fenbeno.RTBBLib.Wrapper;
using System.Collections.Concurrent;

namespace Fenbeno.RTBBLib
{
    public class Bridgeboard
    {
        #region ~~~ main error code definition ~~~

        /// <summary>
        /// Capability flags take one bit each, so several combine with bitwise OR and are tested
        /// with AND; for example, SPI plus GPIO is 4 | 8 = 12.
        /// </summary>
        public const int RT_BBCAP_I2C = 1 << 0;
        public const int RT_BBCAP_COMBO_COMMAND = 1 << 1;
        public const int RT_BBCAP_SPI = 1 << 2;
        public const int RT_BBCAP_GPIO = 1 << 3;
        public const int RT_BBCAP_GPIO_EXT = 1 << 4;
        public const int RT_BBCAP_PWM = 1 << 5;
        public const int RT_BBCAP_ADC = 1 << 6;
        public const int RT_BBCAP_LED = 1 << 7;
        public const int RT_BBCAP_UART = 1 << 8;
        public const int RT_BBCAP_SPI_FULL_DUPLEX = 1 << 9;
        public const int RT_BBCAP_EXTENDED = 1 << 10;
        public const int RT_BBCAP_CUSTOMIZED_COMMAND = 1 << 11;
        public const int RT_BBCAP_DAC = 1 << 12;

        /// <summary>
        /// Zero is success and every failure code below is negative, so callers test for a result
        /// below zero.
        /// </summary>
        public const int RT_BB_SUCCESS = (0);                               /* operation success */
        public const int RT_BB_BAD_PARAMETER = (-1);                        /* invalid paramter */
        public const int RT_BB_HARDWARE_NOT_FOUND = (-2);                   /* cannot found hardware */
        public const int RT_BB_SLAVE_DEVICE_NOT_FOUND = (-3);               /* cannot found slave device */
        public const int RT_BB_TRANSACTION_FAILED = (-4);                   /* unknown transcation error */
        public const int RT_BB_SLAVE_OPENNING_FOR_WRITE_FAILED = (-5);      /* transfer for write failed */
        public const int RT_BB_SLAVE_OPENNING_FOR_READ_FAILED = (-6);       /* transfer for read failed */
        public const int RT_BB_SENDING_MEMORY_ADDRESS_FAILED = (-7);        /* sending memory address failed */
        public const int RT_BB_SENDING_DATA_FAILED = (-8);                  /* sending data failed */
        public const int RT_BB_NOT_IMPLEMENTED = (-9);                      /* Not Implemented */
        public const int RT_BB_NO_ACK = (-10);                              /* no acknowledge; failed to access device */
        public const int RT_BB_DEVICE_BUSY = (-11);                         /* device busy */
        public const int RT_BB_MEMORY_ERROR = (-12);                        /* memory operation failed */
        public const int RT_BB_UNKNOWN_ERROR = (-13);                        /* unknown error */
        public const int RT_BB_I2C_TIMEOUT = (-14);                          /* timeout */
        /// <summary>
        /// Shares the value -14 with RT_BB_I2C_TIMEOUT, so the two cannot be told apart by number.
        /// </summary>
        public const int RT_BB_BUS_TIMEOUT = (-14);                          /* timeout */
        public const int RT_BB_IDLE = (-15);                                 /* idle */
        public const int RT_BB_NO_DATA = (-16);                              /* Data not found */
        public const int RT_BB_BUFFER_OVERFLOW = (-17);                             /* Buffer overflow */
        public const int RT_BB_HARDWARE_NOT_SUPPORT = (-18);                         /* Hardware not support */
        public const int RT_BB_MEMORY_ACCESS_ERROR = (-19);                       /* Memory access error */
        public const int RT_BB_GSMW_PIN_MASK_ERROR = (-20);                       /* GSMW pin mask error */
        public const int RT_BB_SVI2_TIMEOUT = (-21);
        public const int RT_BB_SVI2_NO_POWER_OK = (-22);
        public const int RT_BB_SVI2_ALREADY_BOOTUP = (-23);
        public const int RT_BB_SVI2_ALREADY_POWEROFF = (-24);
        public const int RT_BB_USB_COMMUNICATION_FAILED = (-25);                      /* USB I/O error */
        public const int RT_BB_NOT_FOUND = (-26);                                   /* Data/file not found. */
        public const int RT_BB_UTILITIES_VERSION_INVALID = (-27);                    /* The version of bridgeboard utilities is invalid. */
        public const int RT_BB_UTILITIES_FILE_INVALID = (-28);                    /* rtbb_util.cfg is invalid. */
        public const int RT_BB_NOMEM = (-29);                                   /* Not enough memory */
        public const int RT_BB_RESOURCE_NOT_FOUND = (-30);                   /* cannot found resource. */
        public const int RT_BB_DEV_ALREADY_EXIST = (-31);                   /* Device has existed */
        public const int RT_BB_OPS_ABSENCE = (-32);                   /* Function operation callback omition */
        public const int RT_BB_NOT_SUPPORTED_FORMAT = (-33);                    /* Unkown format error */
        public const int RT_BB_INVALID = (-34);                             /* Invalid request */
        public const int RT_BB_OPERATION_NOT_PERMITTED = (-35);                    /* FW can't accept the request */
        public const int RT_BB_REMAIN_TO_TRANSFER = (-36);                     /* There are remaining data to transfer */
        public const int RT_BB_OVERFLOW_R2T = (-37);                             /* Hardware buffer overflow */
        public const int RT_BB_PARITY_ERROR = (-38);                             /* Parity check failed */
        public const int RT_BB_FRAME_CHECK_SEQ_ERROR = (-39);                             /* FCS error */
        public const int RT_BB_HARDWARE_CHECK_ERROR = (-40);                             /* Sanity check fail */
        public const int RT_BB_SPMI_BUS_PARK_FAIL = (-41);                               /* SPMI Park Fail */
        public const int RT_BB_ARBITRATION_LOST = (-42);                               /* SPMI Bus Arbittration Lose */
        public const int RT_BB_SPMI_FPGA_RX_OVERRUN = (-43);                               /* SPMI RX OVERRUN */
        public const int RT_BB_I3C_IBI_NOT_RECEVIED = (-44);                               /* No requested IBI had been received */
        public const int RT_BB_I3C_PEC_SHOULD_NOT_EN = (-45);                               /* When start with Repeated Start, the PEC should be disabled or will get a wrong PEC value */
        /// <summary>
        /// Equals the magnitude of the last main code, -45, rather than being a code itself.
        /// </summary>
        public const int RT_BB_ERROR_NUM = 45;

        #region ~~~ vendor definied error code ~~~
        /// <summary>
        /// Vendor codes occupy the range from -256 down to -511, clear of the main codes above.
        /// </summary>
        public const int RT_BB_VENDOR_DEFINIED_ERROR_START = (-256);
        public const int RT_BB_VENDOR_DEFINIED_ERROR_END = (-511);
        #endregion ~~~ vendor definied error code ~~~

        #endregion ~~~ main error code definition ~~~

        /// <summary>
        /// The handle that every interface object reaches through its back-reference to this board;
        /// Init subscribes to its Detached event.
        /// </summary>
        internal Wrapper.Bridgeboard bridgeboard;
        /// <summary>
        /// Supplies the name, device path and the I2C and SPI counts used by Init.
        /// </summary>
        private BridgeboardInfo info;
        private GPIO gpio;
        private CFW cfw;
        private GSOW gsow;
        private GSMW gsmw;
        private BATCHCMD batchCmd;
        private I2CAbnormal i2cAbnormal;
        private IOConfig ioconfig;

        /// <summary>
        /// Builds a new Bridgeboard, with a fresh enumeration, on each call rather than returning
        /// an earlier object for the same index.
        /// </summary>
        public static Bridgeboard ConnectToBorad(int index)
        {
            return new Bridgeboard(index);
        }

        /// <summary>
        /// Needs bridgeboard and info to be set first, because both feed the counts and the event
        /// subscription; each constructor calls it once.
        /// </summary>
        private void Init()
        {
            bridgeboard.Detached += DettachHandler;
            for (int i = 0; i < info.I2CCount; i++)
            {
                i2cs.Add(new I2C(this, i));
            }

            for (int i = 0; i < info.SPICount; i++)
            {
                spis.Add(new SPI(this, i));
            }

            gpio = new GPIO(this);
            cfw = new CFW(this);
            gsow = new GSOW(this);
            gsmw = new GSMW(this);
            // The bus count is asked of the handle on every loop test, and its return is used
            // directly as the count, so a negative result builds no SPMI objects.
            for (int i = 0; i < bridgeboard.SPMIGetBusCount(); i++)
            {
                spmis.Add(new SPMI(this, i, false));
            }

            batchCmd = new BATCHCMD(this);
            ioconfig = new IOConfig(this);
            i2cAbnormal = new I2CAbnormal(this);

            // A nonzero status leaves the I3C and Sideband lists empty; on success each bus index
            // gets one I3C and one Sideband object, so the two lists stay the same length.
            if (bridgeboard.I3CGetBusCount(out int i3cBusCount) == 0)
            {
                for (int i = 0; i < i3cBusCount; i++)
                {
                    i3cs.Add(new I3C(this, i));
                    sidebands.Add(new Sideband(this, i));
                }
            }

            // As with I3C, a nonzero status from the count query leaves the SMBus list empty.
            if (bridgeboard.SMBusGetBusCount(out int smbusCount) == 0)
            {
                for (int i = 0; i < smbusCount; i++)
                {
                    smbuses.Add(new SMBus(this, i));
                }
            }
        }

        /// <summary>
        /// These lists are filled only by Init and are handed out as array copies.
        /// </summary>
        private List<I2C> i2cs = new List<I2C>();
        private List<SPI> spis = new List<SPI>();
        private List<SPMI> spmis = new List<SPMI>();
        private List<SMBus> smbuses = new List<SMBus>();
        private List<I3C> i3cs = new List<I3C>();
        private List<Sideband> sidebands = new List<Sideband>();

        /// <summary>
        /// Opens the board at this position in a fresh enumeration and takes its info from the same
        /// enumerator's list, so the index must be valid in that list.
        /// </summary>
        internal Bridgeboard(int index)
        {
            var enumerator = new Enumerator();
            bridgeboard = enumerator.ConnectTo(index).bridgeboard;
            info = enumerator.BridgeboardInfos[index];

            Init();

        }

        /// <summary>
        /// Takes a handle that is already open, together with its info, and skips enumeration.
        /// </summary>
        internal Bridgeboard(Wrapper.Bridgeboard bridgeboard, BridgeboardInfo info)
        {
            this.bridgeboard = bridgeboard;
            this.info = info;

            Init();
        }

        /// <summary>
        /// Asks the handle on every read; nothing is cached.
        /// </summary>
        public bool Connected => bridgeboard.IsConnected();

        public string Name => info.BoardName;

        public string DevicePath => info.DevicePath;

        public BridgeboardInfo BridgeboardInfo => info;

        /// <summary>
        /// Each read returns a new array copied from the list, but the I2C objects in it are the
        /// same instances every time.
        /// </summary>
        public I2C[] I2Cs => i2cs.ToArray();

        public SPI[] SPIs => spis.ToArray();

        public GPIO GPIO => gpio;

        public CFW CFW => cfw;

        public GSOW GSOW => gsow;

        public SPMI[] SPMIs => spmis.ToArray();

        public GSMW GSMW => gsmw;

        public BATCHCMD BATCHCMD => batchCmd;

        public I2CAbnormal I2CAbnormal => i2cAbnormal;

        public SMBus[] SMBuses => smbuses.ToArray();

        public I3C[] I3Cs => i3cs.ToArray();

        public Sideband[] Sidebands => sidebands.ToArray();

        public IOConfig IOConfig => ioconfig;

        /// <summary>
        /// Delegates to the handle; the interface objects built by Init are kept, not rebuilt.
        /// </summary>
        public bool Reconnect()
        {
            return bridgeboard.Reconnect();
        }

        /// <summary>
        /// Raised with this board as its argument when the handle reports that it has been
        /// detached.
        /// </summary>
        public event Action<Bridgeboard> DeattachEvnet;

        /// <summary>
        /// Forwards the handle's Detached event; the null-conditional call does nothing when there
        /// are no subscribers.
        /// </summary>
        internal void DettachHandler()
        {
            DeattachEvnet?.Invoke(this);
        }
    }
}
