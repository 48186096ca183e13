using System;
using System.Text;

namespace drabetia.share.dicom
{
    /// <summary>
    /// One data element parsed from a P-DATA body: its tag, VR and a copy of its value bytes.
    /// </summary>
    public class TagObject
    {
        private readonly bool bigEndian;
        private readonly byte[] data;

        public TagObject(bool bigEndian, uint groupElement, VRTypes.eVRTypes VR, byte[] buffer, int offset, int length)
        {
            this.bigEndian = bigEndian;
            this.groupElement = groupElement;
            this.VR = VR;
            data = new byte[length];
            Array.Copy(buffer, offset, data, 0, length);
        }

        public uint groupElement { get; }
        public ushort group => (ushort)(groupElement >> 16);
        public ushort element => (ushort)(groupElement & 0xFFFF);
        public VRTypes.eVRTypes VR { get; }
        public int Length => data.Length;

        /// <summary>
        /// The value of a binary integer element in the element's byte order; a number held as
        /// text (IS) is parsed, anything else gives 0.
        /// </summary>
        public int ToInt()
        {
            switch (VR)
            {
                case VRTypes.eVRTypes.SS: return CDicomHelper.BytesToInt16(data, 0, bigEndian);
                case VRTypes.eVRTypes.US: return CDicomHelper.BytesToUInt16(data, 0, bigEndian);
                case VRTypes.eVRTypes.SL:
                case VRTypes.eVRTypes.UL: return CDicomHelper.BytesToInt32(data, 0, bigEndian);
            }
            return int.TryParse(ToStringAsString(), out int value) ? value : 0;
        }

        /// <summary>
        /// The value as text, without the space or NUL padding.
        /// </summary>
        public string ToStringAsString()
        {
            return Encoding.UTF8.GetString(data).Trim(' ', '\0');
        }

        public override string ToString()
        {
            switch (VR)
            {
                case VRTypes.eVRTypes.SS:
                case VRTypes.eVRTypes.US:
                case VRTypes.eVRTypes.SL:
                case VRTypes.eVRTypes.UL:
                    return ToInt().ToString();
                case VRTypes.eVRTypes.OB:
                case VRTypes.eVRTypes.OW:
                case VRTypes.eVRTypes.OF:
                case VRTypes.eVRTypes.UN:
                case VRTypes.eVRTypes.SQ:
                case VRTypes.eVRTypes.AT:
                    return BitConverter.ToString(data, 0, Math.Min(data.Length, 16));
            }
            return ToStringAsString();
        }

        /// <summary>
        /// Fixed-width hex, so keys sort in tag order.
        /// </summary>
        public static string TagName(uint groupElement) { return groupElement.ToString("X8"); }
        public string TagName() { return TagName(groupElement); }
    }
}
