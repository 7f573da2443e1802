using System;
using Fenbeno.RTBBLib;

namespace RTBBLibExample
{
    /// <summary>
    /// Lists the attached bridge boards, connects to the first one with an I2C bus and does a few
    /// bus calls. Usage: RTBBLibExample.exe [boards file]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                Environment.SetEnvironmentVariable("RTBB_BOARDS", args[0]);
            }
            Console.WriteLine("Core library version 0x{0:X}, wrapper version 0x{1:X}", Helper.CoreLibVer, Helper.WrapperVer);

            var enumerator = new Enumerator();
            foreach (var info in enumerator.BridgeboardInfos)
            {
                Console.WriteLine("{0}: {1} VID={2} PID={3} I2C buses={4} ({5})",
                    info.IndexOfDevice, info.BoardName, info.VID, info.PID, info.I2CCount, info.DevicePath);
            }

            var i2cBoards = new Enumerator(Bridgeboard.RT_BBCAP_I2C);
            if (i2cBoards.Bridgeboards.Count == 0)
            {
                Console.WriteLine("No board with I2C is attached.");
                return 1;
            }
            Bridgeboard board = i2cBoards.Bridgeboards[0];
            Console.WriteLine("Connected to {0}: {1}", board.Name, board.Connected);

            I2C i2c = board.I2Cs[0];
            i2c.ScanSlaveDevice(out byte[] slaves);
            Console.WriteLine("I2C bus 0 slaves: {0}", string.Join(", ", Array.ConvertAll(slaves, a => "0x" + a.ToString("X2"))));
            if (slaves.Length > 0)
            {
                byte[] written = { 0x12, 0x34, 0x56 };
                i2c.Write(slaves[0], 0x10, written);
                byte[] read = new byte[3];
                i2c.Read(slaves[0], 0x10, ref read);
                Console.WriteLine("Wrote {0} at register 0x10 of 0x{1:X2}, read back {2} (status {3})",
                    BitConverter.ToString(written), slaves[0], BitConverter.ToString(read), i2c.Status);
            }

            GPIO gpio = board.GPIO;
            if (gpio.PinCount > 0)
            {
                gpio.Pins[0].Dir = true;
                gpio.Pins[0].Value = true;
                Console.WriteLine("GPIO pin 0 ({0}) set high, reads {1}", gpio.Pins[0].Name, gpio.Pins[0].Value);
            }
            return 0;
        }
    }
}
