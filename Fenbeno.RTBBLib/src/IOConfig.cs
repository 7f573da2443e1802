using System.Collections.Generic;
using System.Linq;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// Voltage settings for the board's I/O groups. There is no Throwable flag here: every nonzero
    /// return code throws.
    /// </summary>
    public class IOConfig
    {
        private readonly Bridgeboard boardref;

        internal IOConfig(Bridgeboard board)
        {
            this.boardref = board;
        }

        /// <summary>
        /// IO type definition in enum
        /// </summary>
        public enum IOConfigType : int
        {
            /// <summary>
            /// Each value is a distinct single bit, from 0x01 to 0x80.
            /// </summary>
            eRT_IOConfType_I2C = 0x01,
            eRT_IOConfType_SPI = 0x02,
            eRT_IOConfType_GPIO = 0x04,
            eRT_IOConfType_PWM = 0x08,
            eRT_IOConfType_GSOW = 0x10,
            eRT_IOConfType_GSMW = 0x20,
            eRT_IOConfType_DAC = 0x40,
            eRT_IOConfType_ADC = 0x80,
        }

        /// <summary>
        /// Get available I/O voltage levels (in mV).
        /// </summary>
        /// <param name="nType">IO config type</param>
        /// <param name="nIOPort">IO port</param>
        /// <returns>List of voltage levels</returns>
        public List<int> GetIOVoltageList(IOConfigType nType, int nIOPort)
        {
            int retCode;
            int[] voltages;
            // Voltages are in millivolts. The list is built from the returned array, and only when
            // the return code is 0.
            retCode = boardref.bridgeboard.IOConfigGetIOVoltageList((int)nType, nIOPort, out voltages);

            if (retCode != 0)
            {
                throw new BridgeboardException(retCode);
            }

            return voltages.ToList();
        }

        /// <summary>
        /// Get current I/O voltage level (in mV).
        /// </summary>
        /// <param name="nType">IO config type</param>
        /// <param name="nIOPort">IO port</param>
        /// <returns>Current voltage level</returns>
        public int GetIOVoltage(IOConfigType nType, int nIOPort)
        {
            int retCode;
            int voltage;
            retCode = boardref.bridgeboard.IOConfigGetIOVoltage((int)nType, nIOPort, out voltage);

            if (retCode != 0)
            {
                throw new BridgeboardException(retCode);
            }
            return voltage;
        }

        /// <summary>
        /// Set I/O voltage level level (in mV).
        /// </summary>
        /// <param name="nType">IO config type</param>
        /// <param name="nIOPort">IO port</param>
        /// <param name="mv">Voltage to set</param>
        public void SetIOVoltage(IOConfigType nType, int nIOPort, int mv)
        {
            // mv is passed through unchecked. Picking a value that GetIOVoltageList reports for
            // the same type and port is up to the caller.
            int retCode = boardref.bridgeboard.IOConfigSetIOVoltage((int)nType, nIOPort, mv);
            if (retCode != 0)
            {
                throw new BridgeboardException(retCode);
            }
        }
    }
}
