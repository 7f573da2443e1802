/*
 * Exposes the board's GPIO as individual pins and whole ports, with each property making a direct
 * call on the board handle; the only local caches are the per-pin name lists. GPIO owns two
 * indexers, PinAgent and PortAgent, which create a GPIOPin or GPIOPort the first time an index is
 * requested and return the same object afterwards. Pins, ports and agents all write the handle's
 * return code into the shared GPIO.status field and check GPIO.Throwable. As a result, Status
 * reflects the last call made through any of them, and error handling is switched for all of them
 * at once. Counts are queried from the board again on every indexer access.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class GPIOPin
    {
        /// <summary>
        /// Board-wide pin index; Port and Position split it using the board's GPIOBitsType.
        /// </summary>
        private int pinNumber;
        private Bridgeboard boardref;
        private GPIO gpioc;
        /// <summary>
        /// Guards the lazy fill of modeNames and selectionNames, so concurrent first reads do not
        /// each query the board.
        /// </summary>
        private object accessLock = new object();
        /// <summary>
        /// Filled on the first read and then kept for the life of this pin object; a read that
        /// leaves it null is retried on the next access.
        /// </summary>
        private string[] modeNames;
        private string[] selectionNames;

        internal GPIOPin(GPIO gpioc, int pin)
        {
            this.gpioc = gpioc;
            boardref = gpioc.boardref;
            pinNumber = pin;
        }

        public bool Value
        {
            get
            {
                // On failure with Throwable off, the value returned is whatever the handle put in
                // the out parameter, and Status holds the error.
                int status = boardref.bridgeboard.GPIOSingleRead(pinNumber, out bool value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return value;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOSingleWrite(pinNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }

        public bool Dir
        {
            get
            {
                int status = boardref.bridgeboard.GPIOSingleGetOutput(pinNumber, out bool value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }

                return value;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOSingleSetOutput(pinNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }

        public bool OpenDrain
        {
            get
            {
                int status = boardref.bridgeboard.GPIOGetOpenDrain(pinNumber, out bool value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return value;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOSetOpenDrain(pinNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }

        public string Name
        {
            get
            {
                int status, selection;
                // Only the name is returned; the selection reported with it is discarded, and
                // Selection makes its own query.
                status = boardref.bridgeboard.GPIOGetPinNameAndSel(pinNumber, out selection, out string name);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return name;
            }
        }

        public int Selection
        {
            get
            {
                int status = boardref.bridgeboard.GPIOGetPinSel(pinNumber, out int sel);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return sel;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOSetPinSel(pinNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }

        public int Mode
        {
            get
            {
                int status = boardref.bridgeboard.GPIOGetPinMode(pinNumber, out int mode);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return mode;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOSetPinMode(pinNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }

        public string[] ModeNames
        {
            get
            {

                lock (accessLock)
                {
                    if (modeNames == null)
                    {
                        // Passed by ref so the handle can fill the cached field directly; if the
                        // call fails with Throwable set, the exception leaves the field as the
                        // call left it.
                        int status = boardref.bridgeboard.GPIOGetModeNames(pinNumber, ref modeNames);
                        gpioc.status = status;

                        if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                        {
                            throw new BridgeboardException(status);
                        }
                    }

                    return modeNames;
                }
            }
        }

        public string[] SelectionNames
        {
            get
            {
                lock (accessLock)
                {
                    if (selectionNames == null)
                    {
                        int status = boardref.bridgeboard.GPIOGetSelNames(pinNumber, ref selectionNames);
                        gpioc.status = status;

                        if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                        {
                            throw new BridgeboardException(status);
                        }
                    }

                    return selectionNames;
                }
            }
        }

        /// <summary>
        /// Port and Position split the pin index by the board's GPIOBitsType; with 8 bits per port,
        /// pin 13 is port 1, position 5. A GPIOBitsType of 0 makes both throw
        /// DivideByZeroException.
        /// </summary>
        public int Port => pinNumber / boardref.BridgeboardInfo.GPIOBitsType;

        public int Position => pinNumber % boardref.BridgeboardInfo.GPIOBitsType;
    }
    public class GPIOPort
    {
        /// <summary>
        /// Port index passed unchanged to every port call on the handle.
        /// </summary>
        int portNumber;
        Bridgeboard boardref;
        GPIO gpioc;

        internal GPIOPort(GPIO gpioc, int index)
        {
            this.gpioc = gpioc;
            boardref = gpioc.boardref;
            portNumber = index;
        }

        /// <summary>
        /// Reads or writes the whole port in one call, as one int.
        /// </summary>
        public int Value
        {
            get
            {
                int status = boardref.bridgeboard.GPIOPortRead(portNumber, out int value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return value;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOPortWrite(portNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }

        public int Dir
        {
            get
            {
                int status = boardref.bridgeboard.GPIOPortGetOutput(portNumber, out int value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
                return value;
            }
            set
            {
                int status = boardref.bridgeboard.GPIOPortSetOutput(portNumber, value);
                gpioc.status = status;

                if (status < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.Throwable)
                {
                    throw new BridgeboardException(status);
                }
            }
        }
    }
    public class GPIO
    {
        /// <summary>
        /// Internal so that the agents, pins and ports can reach the handle through this GPIO
        /// object.
        /// </summary>
        internal Bridgeboard boardref;
        private PinAgent pins;
        private PortAgent ports;
        /// <summary>
        /// Read directly by the agents' Count properties, and through Throwable by pins and ports.
        /// </summary>
        private bool throwable;

        internal GPIO(Bridgeboard board)
        {
            boardref = board;
            pins = new PinAgent(this);
            ports = new PortAgent(this);
        }

        public PinAgent Pins => pins;

        public PortAgent Ports => ports;

        public bool Throwable { get => throwable; set => throwable = value; }

        /// <summary>
        /// Last-result field shared by every pin, port and agent; after a successful Count it holds
        /// the count itself, not 0.
        /// </summary>
        internal int status=0;
        public int Status => status;

        public int PinCount => pins.Count;

        public int PortCount => ports.Count;

        /// <summary>
        /// Collection of pins addressed by index, with each GPIOPin created on demand.
        /// </summary>
        public class PinAgent
        {
            private GPIO gpioc;
            private Bridgeboard boardref;
            /// <summary>
            /// Lets repeated lookups of the same index return one object, so that object's name
            /// caches persist.
            /// </summary>
            private Dictionary<int, GPIOPin> pins = new Dictionary<int, GPIOPin>();

            internal PinAgent(GPIO gpioc)
            {
                this.gpioc = gpioc;
                boardref = gpioc.boardref;
            }

            public int Count
            {
                get
                {
                    // Queried from the board on every access; when Throwable is off, a negative
                    // error code is returned as the count.
                    int count = boardref.bridgeboard.GPIOGetPinCount();
                    gpioc.status = count;

                    if (count < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.throwable)
                    {
                        throw new BridgeboardException(count);
                    }

                    return count;
                }
            }

            public GPIOPin this[int index]
            {
                get
                {
                    // Count is queried again here, so every lookup costs one board call. Indexes
                    // at or beyond the count give null, and a negative error from Count makes
                    // every non-negative index give null.
                    if (index >= Count)
                    {
                        return null;
                    }

                    if (pins.ContainsKey(index))
                    {
                        return pins[index];
                    }
                    else
                    {
                        // The first access creates the pin; later accesses return the stored
                        // object.
                        pins[index] = new GPIOPin(gpioc, index);
                        return pins[index];
                    }
                }
            }
        }

        /// <summary>
        /// Same create-on-demand pattern as PinAgent, for whole ports.
        /// </summary>
        public class PortAgent
        {
            private Bridgeboard boardref;
            private Dictionary<int, GPIOPort> ports = new Dictionary<int, GPIOPort>();
            GPIO gpioc;

            internal PortAgent(GPIO gpioc)
            {
                this.gpioc = gpioc;
                boardref = gpioc.boardref;
            }

            public int Count
            {
                get
                {
                    // Re-queried on every access, with the same rule: a negative result is an
                    // error code and is also stored in status.
                    int count = boardref.bridgeboard.GPIOGetPortCount();
                    gpioc.status = count;

                    if (count < (int)ReturnErrorCode.RT_BB_SUCCESS && gpioc.throwable)
                    {
                        throw new BridgeboardException(count);
                    }
                    return count;
                }
            }

            public GPIOPort this[int index]
            {
                get
                {
                    // Indexes at or beyond the current port count give null, and so does every
                    // non-negative index when the count query fails.
                    if (index >= Count)
                    {
                        return null;
                    }

                    if (ports.ContainsKey(index))
                    {
                        return ports[index];
                    }
                    else
                    {
                        ports[index] = new GPIOPort(gpioc, index);
                        return ports[index];
                    }
                }
            }
        }
    }
}
