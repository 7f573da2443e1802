/*
 * Lists attached boards and opens connections to them on demand. Enumerator builds its list of
 * BridgeboardInfo records once, in its constructor. It asks the wrapper enumerator about every
 * device and copies each raw record with CpyInfo. Depending on the constructor, it then keeps all
 * records, only those whose Capability has every requested bit, or only those whose name matches.
 * BridgeboardAgent indexes into that list, or into an IsoEnumerator's list, connects the first
 * time an index is read and caches the resulting Bridgeboard. Nothing here rebuilds the list after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    /// <summary>
    /// List view over one source of boards. Which constructor was used fixes whether that source is
    /// an Enumerator or an IsoEnumerator.
    /// </summary>
    public class BridgeboardAgent
    {
        private readonly Enumerator enumerator;
        /// <summary>
        /// Defaults to false and is set only by the IsoEnumerator constructor. The indexer and
        /// Count branch on it to pick the non-null source.
        /// </summary>
        private readonly bool isIsoEnumerator;
        private readonly IsoEnumerator isoEnumerator;
        /// <summary>
        /// Cache keyed by list position. An entry is added on first access and never removed, so
        /// one index keeps mapping to the same Bridgeboard for this agent's life.
        /// </summary>
        private readonly Dictionary<int, Bridgeboard> connectedBoards = new Dictionary<int, Bridgeboard>();

        internal BridgeboardAgent(Enumerator enumerator)
        {
            this.enumerator = enumerator;
        }

        internal BridgeboardAgent(IsoEnumerator isoEnumerator)
        {
            this.isIsoEnumerator = true;
            this.isoEnumerator = isoEnumerator;
        }

        public Bridgeboard this[int index]
        {
            get
            {
                // Example: with Count 2, index 2 returns null instead of throwing. Index 0
                // connects on its first read and comes from the cache after that.
                if (index >= Count)
                {
                    return null;
                }
                if (connectedBoards.ContainsKey(index))
                {
                    return connectedBoards[index];
                }

                if ( isIsoEnumerator == false )
                {
                    // Stored before returning, so the next read of this index skips ConnectTo.
                    connectedBoards[index] = enumerator.ConnectTo(index);
                    return connectedBoards[index];
                } else
                {
                    // Uses the same caching for the iso source, through ConnetToAsBridgeboard.
                    connectedBoards[index] = isoEnumerator.ConnetToAsBridgeboard(index);
                    return connectedBoards[index];
                }
            }
        }

        public int Count
        {
            get
            {
                // Read on every indexer call, so for the iso source the Count() enumeration is
                // repeated each time.
                if (isIsoEnumerator == false)
                    return enumerator.bridgeboardInfos.Count;
                else
                    return isoEnumerator.IsoBoardInfos.Count();
            }
        }
    }

    public class Enumerator
    {
        /// <summary>
        /// Created on the first read of Bridgeboards and then reused, so all callers share one
        /// connection cache.
        /// </summary>
        private BridgeboardAgent boardAgent;

        #region Public API

        /// <summary>
        /// Keeps every device the wrapper reports, with no filter.
        /// </summary>
        public Enumerator()
        {
            bridgeboardInfos = new List<BridgeboardInfo>();
            enumerator = new Wrapper.Enumerator();
            int len = enumerator.Count;
            for (int i = 0; i < len; ++i)
            {
                BridgeboardInfo info = new BridgeboardInfo();
                Wrapper.BridgeboardInfo rawBridgeboardInfo = new Wrapper.BridgeboardInfo();
                enumerator.GetBridgeInfo(i, ref rawBridgeboardInfo);
                CpyInfo(out info, rawBridgeboardInfo);
                bridgeboardInfos.Add(info);
            }
        }

        /// <summary>
        /// Positions in this list are the indexes BridgeboardAgent uses. After filtering, they need
        /// not equal a board's IndexOfDevice.
        /// </summary>
        internal List<BridgeboardInfo> bridgeboardInfos;

        public Enumerator(Int64 capabilities)
        {
            bridgeboardInfos = new List<BridgeboardInfo>();
            enumerator = new Wrapper.Enumerator();
            int len = enumerator.Count;
            for (int i = 0; i < len; ++i)
            {
                BridgeboardInfo info = new BridgeboardInfo();
                Wrapper.BridgeboardInfo rawBridgeboardInfo = new Wrapper.BridgeboardInfo();
                enumerator.GetBridgeInfo(i, ref rawBridgeboardInfo);
                CpyInfo(out info, rawBridgeboardInfo);
                // Every requested bit must be present. Example: capabilities 0b101 keeps a board
                // with 0b111, because 0b111 & 0b101 = 0b101, but drops one with 0b100.
                // Capabilities 0 keeps every board.
                if ((info.Capability & capabilities) == capabilities)
                {
                    bridgeboardInfos.Add(info);
                }
            }
        }

        public Enumerator(string boardName)
        {
            bridgeboardInfos = new List<BridgeboardInfo>();
            enumerator = new Wrapper.Enumerator();
            int len = enumerator.Count;
            for (int i = 0; i < len; ++i)
            {
                BridgeboardInfo info = new BridgeboardInfo();
                Wrapper.BridgeboardInfo rawBridgeboardInfo = new Wrapper.BridgeboardInfo();
                enumerator.GetBridgeInfo(i, ref rawBridgeboardInfo);
                CpyInfo(out info, rawBridgeboardInfo);
                // Accepts the bare model name or the same name with the "Fenbeno " prefix. The
                // comparison is exact and case-sensitive.
                if (( info.BoardName == boardName) || ( info.BoardName == "Fenbeno " + boardName ))
                {
                    bridgeboardInfos.Add(info);
                }
            }
        }

        /// <summary>
        /// Returns a new array on each read, so editing it does not change the internal list.
        /// </summary>
        public BridgeboardInfo[] BridgeboardInfos => bridgeboardInfos.ToArray();

        public BridgeboardAgent Bridgeboards
        {
            get
            {
                if (boardAgent == null)
                {
                    boardAgent = new BridgeboardAgent(this);
                }
                return boardAgent;
            }
        }
        #endregion

        #region Private API
        /// <summary>
        /// Created once per Enumerator; listing in the constructor and ConnectTo both go through
        /// it.
        /// </summary>
        private Wrapper.Enumerator enumerator;

        /// <summary>
        /// index selects from the filtered list for the board info, and that board's own index is
        /// passed to the wrapper's ConnectTo.
        /// </summary>
        internal Bridgeboard ConnectTo(int index)
        {
            // The new Bridgeboard receives both the wrapper connection and the matching info
            // record.
            return new Bridgeboard(enumerator.ConnectTo(bridgeboardInfos[index].IndexOfDevice), bridgeboardInfos[index]);
        }

        /// <summary>
        /// The string fields are read from unmanaged ANSI pointers with Marshal.PtrToStringAnsi,
        /// which returns null for a zero pointer. The numeric fields are copied directly. info is
        /// passed with in, so the raw record is read by reference and not modified.
        /// </summary>
        internal static void CpyInfo(out BridgeboardInfo bridgeboardInfo, in Wrapper.BridgeboardInfo info)
        {
            bridgeboardInfo.VendorName = Marshal.PtrToStringAnsi(info.VendorName);
            bridgeboardInfo.ControllerName = Marshal.PtrToStringAnsi(info.ControllerName);
            bridgeboardInfo.LibraryName = Marshal.PtrToStringAnsi(info.LibraryName);
            bridgeboardInfo.LibraryPath = Marshal.PtrToStringAnsi(info.LibraryPath);
            bridgeboardInfo.FirmwareInfo = Marshal.PtrToStringAnsi(info.FirmwareInfo);
            bridgeboardInfo.DevicePath = Marshal.PtrToStringAnsi(info.DevicePath);
            bridgeboardInfo.BoardName = Marshal.PtrToStringAnsi(info.BoardName);
            bridgeboardInfo.IndexOfDevice = info.IndexOfDevice;
            bridgeboardInfo.VID = info.VID;
            bridgeboardInfo.PID = info.PID;
            bridgeboardInfo.Capability = info.Capability;

            bridgeboardInfo.GPIOBitsType = info.GPIOBitsType;
            bridgeboardInfo.GPIOPinCount = info.GPIOPinCount;
            bridgeboardInfo.I2CCount = info.I2CCount;
            bridgeboardInfo.SPICount = info.SPICount;
            bridgeboardInfo.UARTCount = info.UARTCount;
            bridgeboardInfo.PWMCount = info.PWMCount;
            bridgeboardInfo.GSOWCount = info.GSOWCount;
            bridgeboardInfo.GSMWCount = info.GSMWCount;
            bridgeboardInfo.SerialNumber = info.SerialNumber;
        }
        #endregion
    }
}
