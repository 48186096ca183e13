/*
 * Converts a struct to and from a raw byte array by marshalling it through a temporary unmanaged
 * buffer of Marshal.SizeOf bytes. Test round-trips a packed sample struct through both methods.
 */
using System;
using System.Runtime.InteropServices;

namespace drabetia.share.utils
{
    public class CMarshalHelper
    {
        /// <summary>
        /// Pack 1 removes padding, so the marshalled size is the sum of the field sizes,
        /// 1+1+3+4+4+2+4+8, that is 27 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct mystruct
        {
            internal byte b0;
            internal byte b1;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            internal byte[] ba;
            internal int i0;
            internal int i1;
            internal UInt16 u16;
            internal UInt32 u32;
            internal UInt64 u64;

            internal mystruct(int junk)
            {
                this.b0 = 0;
                this.b1 = 0;
                // ba gets exactly the three elements that SizeConst declares for the inline array.
                this.ba = new byte[3];
                this.i0 = 0;
                this.i1 = 0;
                this.u16 = 0;
                this.u32 = 0;
                this.u64 = 0;
            }
        }

        public static byte[] SerializeMessage<T>(T msg) where T : struct
        {
            int msglen = Marshal.SizeOf(typeof(T));
            byte[] data = new byte[msglen];
            IntPtr ptr = Marshal.AllocHGlobal(msglen);
            // The false argument skips freeing any earlier contents of the freshly allocated
            // buffer.
            Marshal.StructureToPtr(msg, ptr, false);
            Marshal.Copy(ptr, data, 0, msglen);
            Marshal.FreeHGlobal(ptr);
            return data;
        }

        public static T DeserializeMsg<T>(byte[] data) where T : struct
        {
            int msglen = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(msglen); ;
            // data needs at least Marshal.SizeOf(T) bytes; any bytes past that are ignored.
            Marshal.Copy(data, 0, ptr, msglen);
            T msg = ((T)Marshal.PtrToStructure(ptr, typeof(T)));
            Marshal.FreeHGlobal(ptr);

            return msg;
        }

        public static void Test()
        {
            mystruct msg = new mystruct(0);      // allocates the inline array
            msg.b0 = (byte)'E';
            msg.b1 = (byte)'M';
            msg.ba[0] = (byte)0;
            msg.ba[1] = (byte)1;
            msg.ba[2] = (byte)2;
            msg.i0 = 0x1b41;
            msg.i1 = 0x1e59;
            msg.u16 = 0x1234;
            msg.u32 = 0x12345678;
            msg.u64 = 0x6912345678;

            byte[] data = SerializeMessage(msg);
            // The round-tripped struct is discarded; the call only exercises both directions.
            DeserializeMsg<mystruct>(data);

        }
    }
}
