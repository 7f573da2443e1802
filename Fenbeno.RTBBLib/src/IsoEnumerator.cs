// File: dotnetwrapper_i3c/IsoEnumerator.cs
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices; // Required for Marshal.PtrToStringAnsi

using Fenbeno.RTBBLib.Wrapper;

namespace Fenbeno.RTBBLib
{
    public class IsoEnumerator
    {
        private IsoBoardAgent boardAgent = null;
        private BridgeboardAgent bridgeboardAgent = null;

        /// <summary>
        /// The native enumerator is shared with both agents; its Count sets how many slots
        /// IsoBoardAgent allocates and which indexes ConnectTo accepts.
        /// </summary>
        internal Fenbeno.RTBBLib.Wrapper.IsoEnumerator wrapperEnumerator;

        /// <summary>
        /// Turns the native info record into the managed one: each string field is a pointer read
        /// as an ANSI string, and the scalar fields are copied as they are.
        /// </summary>
        private void CpyInfo(out IsoboardInfo isoboardInfo, in Fenbeno.RTBBLib.Wrapper.IsoboardInfo info)
        {
            isoboardInfo.VendorName = Marshal.PtrToStringAnsi(info.VendorName);
            isoboardInfo.ControllerName = Marshal.PtrToStringAnsi(info.ControllerName);
            isoboardInfo.LibraryName = Marshal.PtrToStringAnsi(info.LibraryName);
            isoboardInfo.LibraryPath = Marshal.PtrToStringAnsi(info.LibraryPath);
            isoboardInfo.DevicePath = Marshal.PtrToStringAnsi(info.DevicePath);
            isoboardInfo.BoardName = Marshal.PtrToStringAnsi(info.BoardName);
            isoboardInfo.FirmwareName = Marshal.PtrToStringAnsi(info.FirmwareName);
            // Copy scaler values
            isoboardInfo.FirmwareVersion = info.FirmwareVersion;
            isoboardInfo.IndexOfDevice = info.IndexOfDevice;
            isoboardInfo.VID = info.VID;
            isoboardInfo.PID = info.PID;
            isoboardInfo.SerialNumber = info.SerialNumber;
        }

        /// <summary>
        /// Isoboard enumerator constructor taking string array of board names.
        /// </summary>
        /// <param name="boardNames">Board names string array.</param>
        public IsoEnumerator(string[] boardNames)
        {
            isoboardInfos = new List<IsoboardInfo>();

            // The native enumerator is built from the caller's names and their count, so a null
            // boardNames throws here before anything is enumerated.
            wrapperEnumerator = new Fenbeno.RTBBLib.Wrapper.IsoEnumerator(ref boardNames, boardNames.Length);

            int count;
            // One native record is reused for every index and overwritten by each GetIsoBoardInfo
            // call; it is safe only because CpyInfo copies all fields out before the next call.
            Fenbeno.RTBBLib.Wrapper.IsoboardInfo wrapperInfo = new Fenbeno.RTBBLib.Wrapper.IsoboardInfo();

            // Count is read once, so isoboardInfos is a snapshot of the boards present at
            // construction and is not refreshed later.
            count = wrapperEnumerator.Count;
            for (int index = 0; index < count; ++index)
            {
                IsoboardInfo info;
                wrapperEnumerator.GetIsoBoardInfo(index, ref wrapperInfo);
                CpyInfo(out info, in wrapperInfo);
                isoboardInfos.Add(info);
            }
        }
        internal List<IsoboardInfo> isoboardInfos;

        /// <summary>
        /// Enumeral infomation of containing isoboards.
        /// </summary>
        public IsoboardInfo[] IsoBoardInfos
        {
            get
            {
                // ToArray returns a copy, so callers cannot change the internal list through this
                // property.
                return isoboardInfos.ToArray();
            }
        }

        /// <summary>
        /// Create an isoboard agent.
        /// </summary>
        public IsoBoardAgent Isoboards
        {
            get
            {
                // The agent is created once and the same instance is returned afterwards, which
                // keeps its cached connections alive between calls.
                if (boardAgent == null)
                {
                    boardAgent = new IsoBoardAgent(this);
                }
                return boardAgent;
            }
        }

        /// <summary>
        /// Create a bridgeboard agent.
        /// </summary>
        public BridgeboardAgent Bridgeboards
        {
            get
            {
                if (bridgeboardAgent == null)
                {
                    bridgeboardAgent = new BridgeboardAgent(this);
                }
                return bridgeboardAgent;
            }
        }

        /// <summary>
        /// Connect to a board by index.
        /// </summary>
        internal IsoBoard ConnectTo(int index)
        {
            // A null native board is passed back as null, and the agent's indexer then stores that
            // null in its slot.
            Fenbeno.RTBBLib.Wrapper.Isoboard iso = wrapperEnumerator.ConnectToIso(index);

            if (iso == null)
            {
                return null;
            }

            // The info is read again from the connected board instead of being taken from
            // isoboardInfos, so it describes the board as it is at connection time.
            Fenbeno.RTBBLib.Wrapper.IsoboardInfo wrapperInfo = new Fenbeno.RTBBLib.Wrapper.IsoboardInfo();
            iso.GetIsoBoardInfo(ref wrapperInfo);

            IsoboardInfo info;
            CpyInfo(out info, in wrapperInfo);

            return new IsoBoard(iso, info);
        }

        /// <summary>
        /// Convert isoboard to bridgeboard.
        /// </summary>
        internal Bridgeboard ConnetToAsBridgeboard(int index)
        {
            // Opens the same index through the bridgeboard interface of the native enumerator
            // rather than the isoboard one; null again means the connection failed.
            Fenbeno.RTBBLib.Wrapper.Bridgeboard br = wrapperEnumerator.ConnectToIsoAsBridge(index);
            if (br == null)
            {
                return null;
            }

            Fenbeno.RTBBLib.Wrapper.BridgeboardInfo wrapperInfo = new Fenbeno.RTBBLib.Wrapper.BridgeboardInfo();
            br.GetBridgeInfo(ref wrapperInfo);

            BridgeboardInfo info;
            // Fills info from wrapperInfo using the static CpyInfo on Enumerator before br is
            // wrapped in a managed Bridgeboard.
            Enumerator.CpyInfo(out info, in wrapperInfo); // Reuse the CpyInfo from Enumerator class

            return new Bridgeboard(br, info);
        }
    }
}
