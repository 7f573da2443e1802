/*
 * Models an argument block for sideband common commands as an explicit-layout class whose fields
 * overlap at shared offsets. UnmanagedPtr2ManagedStru fills it from a native ccc_arg pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Fenbeno.RTBBLib.Wrapper
{
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Pack = 8)]
    public class SidebandCCCArg
    {
        /// <summary>
        /// Offset 0 is shared, so setting status also changes enec_byte, disec_byte, devcap, hid
        /// and devCtrlB0. devCtrlB1 overlaps the high byte of status and devcap.
        /// </summary>
        [FieldOffset(0)] public byte enec_byte;
        [FieldOffset(0)] public byte disec_byte;

        [FieldOffset(0)] public ushort status;
        [FieldOffset(0)] public ushort devcap;
        [FieldOffset(0)] public byte hid;

        [FieldOffset(0)] public byte devCtrlB0;
        [FieldOffset(1)] public byte devCtrlB1;
        // The arrays are references, which may not overlap other fields or sit off pointer
        // alignment (the type would fail to load), so they live after the union's bytes.
        [FieldOffset(8)] [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] payload;
        [FieldOffset(6)] public byte payloadLen;

        [FieldOffset(2)] public byte devCtrl1AdrOfs;
        [FieldOffset(3)] public byte devCtrl1DataLen;
        [FieldOffset(16)] [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] devCtrl1Data;

        /// <summary>
        /// Copies byte by byte from the native block: bytes 0 to 3 go into the four devCtrl fields,
        /// then the 16 bytes starting at offset 4 go into devCtrl1Data. A null pointer leaves the
        /// object unchanged. devCtrl1Data must already hold at least 16 elements.
        /// </summary>
        public unsafe void UnmanagedPtr2ManagedStru(IntPtr ptr)
        {
            ccc_arg* uptr = (ccc_arg*)ptr.ToPointer();
            if (uptr != null) {
                devCtrlB0 = *((byte*)uptr + 0);
                devCtrlB1 = *((byte*)uptr + 1);
                devCtrl1AdrOfs = *((byte*)uptr + 2);
                devCtrl1DataLen = *((byte*)uptr + 3);
                for (int ii = 0; ii < 16; ii++)
                {
                    devCtrl1Data[ii] = *((byte*)uptr + 4 + ii);
                }
            }
        }
    }
}
