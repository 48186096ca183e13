using System;
using System.Text;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    public class CDataElement
    {
        // Command Data Set Type (0000,0800) and Status (0000,0900) values.
        public enum eDataSetType { DataSetMissing = 0x0101 }
        public enum eStatus { Success = 0x0000, OneOrMoreFailures = 0xB000 }

        /// <summary>
        /// Reads one tag header starting at offset and leaves offset at the first value byte.
        /// Throws DicomException when a header field would run past size or the buffer.
        /// </summary>
        public static void ReadTag(byte[] buffer, ref int offset, int size, 
            bool implicitVr, bool bigEndian,
            out ushort group, out ushort element, out uint groupElement,
            out VRTypes.eVRTypes tagVR, out uint len)
        {

            // Four bytes cover the 16-bit group and 16-bit element read next.
            EnsureAvailable(buffer, offset, size, 4);
            group = CDicomHelper.ReadUInt16(buffer, ref offset, bigEndian);
            element = CDicomHelper.ReadUInt16(buffer, ref offset, bigEndian);
            groupElement = TagId.GroupElement(group, element);
            
            tagVR = VRDict.GetVRType((TagId.eGroupElement)groupElement);
            
            // Item and delimiter tags (group FFFE) carry no VR bytes even when the stream is
            // explicit, so they take the same path as implicit VR.
            if (implicitVr || (group == 0xFFFE))
            {
                // Implicit value representation, VR is looked up from dictionary
                EnsureAvailable(buffer, offset, size, 4);
                len = CDicomHelper.ReadUInt32(buffer, ref offset, bigEndian);
                return;
            }
            // Explicit VR (since VR is encoded in stream)
            EnsureAvailable(buffer, offset, size, 4);
            // Each VR byte is cast straight to a char; the two post-increments advance offset past
            // both bytes, first character first.
            string s = string.Format("{0}{1}", (char)buffer[offset++], (char)buffer[offset++]);
            tagVR = VRTypes.ParseVRType(s);
            
            // The explicit header always starts with a 16-bit length; for the long-form VRs below
            // it is only the reserved field, and it is replaced by the 32-bit length that follows
            // it.
            len = CDicomHelper.ReadUInt16(buffer, ref offset, bigEndian);  // always a U16 at first

            switch (tagVR)
            {
                case VRTypes.eVRTypes.OB:
                case VRTypes.eVRTypes.OF:
                case VRTypes.eVRTypes.OW:
                case VRTypes.eVRTypes.SQ:
                case VRTypes.eVRTypes.UN:
                case VRTypes.eVRTypes.UT:
                    // Assuming seconds U16 is 0...
                    if (0 != len)
                    {
                        CLogger.Log.Error(string.Format("Explicit Tag Sequence ({0}) Length ({1}) should of been zero.", tagVR, len));
                    }
                    // The reserved field has already been read, so the real 32-bit length starts
                    // here.
                    EnsureAvailable(buffer, offset, size, 4);
                    len = CDicomHelper.ReadUInt32(buffer, ref offset, bigEndian);
                    break;
                default:
                    // An unparsed VR only logs an error; the 16-bit length is still returned, so
                    // the caller keeps parsing from the same offset.
                    if (tagVR == default(VRTypes.eVRTypes))
                    {
                        CLogger.Log.Error(string.Format("Explicit Tag is not valid: {0}", s));
                    }
                    break;
            }
        }

        private static void EnsureAvailable(byte[] buffer, int offset, int size, int count)
        {
            // Bounds by the smaller of size and the array length, so a size that claims more than
            // the buffer holds never allows reading past the array.
            int end = Math.Min(size, buffer.Length);
            // Written as count > end - offset rather than offset + count > end, so the sum cannot
            // overflow int.
            if (offset < 0 || offset > end || count > end - offset)
            {
                throw new DicomException(string.Format("Tag header truncated at offset {0} (size {1})", offset, size));
            }
        }

        /// <summary>
        /// Writes the header, the data, and an even-length pad. A null data array is written as a
        /// zero-length value.
        /// </summary>
        private static void WriteTag(CMyBuf MyBuf, TagId.eGroupElement groupElement, bool implicitVr, bool bigEndian, byte[] data, VRTypes.eVRTypes VR)
        {
            byte paddingChar = VRTypes.GetPaddingChar(VR);

            WriteGroupElement(MyBuf, groupElement, bigEndian);

            if (data == null) data = new byte[0]; // hope this is ok!

            int dataLen = data.Length;

            // pad the length
            dataLen += dataLen % 2;

            // IMPLICIT VR
            if (implicitVr)
            {
                CDicomHelper.WriteInt4(MyBuf, (uint)dataLen, bigEndian);
            }
            else
            {
                // EXPLICIT VR
                string sVR = VR.ToString();

                // pad VR (shouldn't happen)
                if (string.IsNullOrEmpty(sVR)) sVR = "  ";
                else if (sVR.Length < 2) sVR += " ";

                MyBuf.Write(new byte[] { (byte)sVR[0] });
                MyBuf.Write(new byte[] { (byte)sVR[1] });

                switch (VR)
                {
                    case VRTypes.eVRTypes.OB:
                    case VRTypes.eVRTypes.OF:
                    case VRTypes.eVRTypes.OW:
                    case VRTypes.eVRTypes.SQ:
                    case VRTypes.eVRTypes.UN:
                    case VRTypes.eVRTypes.UT:
                        // Explicit +32Bit length
                        CDicomHelper.WriteInt2(MyBuf, 0, bigEndian);
                        CDicomHelper.WriteInt4(MyBuf, (uint)dataLen, bigEndian);
                        break;
                    default:
                        // just Explicit 16Bit Data Length
                        CDicomHelper.WriteInt2(MyBuf, dataLen, bigEndian);
                        break;
                }
            }

            MyBuf.Write(data);

            // Tests the unpadded data length, so exactly one padding byte is added whenever the
            // header length was rounded up.
            if (data.Length % 2 != 0)
            {
                // incase we sent an odd amount of data, maintain EVEN byte-padding
                MyBuf.Write(new byte[] { paddingChar });
            }
        }


        /// <summary>
        /// Write a tag where the data is a byte[]
        /// </summary>
        /// <param name="implicitVr">Not sure if this is how the DICOM stds work</param>
        /// <param name="bigEndian">Goes with byte-order (never used?)</param>
        public static void WriteTag(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement, params byte[] data)
        {
            // When writing strings for data a given tag, make sure it isn't known to be another type of tag...
            VRTypes.eVRTypes vr = VRDict.GetVRType(groupElement);
            // Tags whose VR is numeric are rejected, since raw bytes would not get their fixed 2-
            // or 4-byte length.
            switch (vr)
            {
                // These all reference number data
                case VRTypes.eVRTypes.SL: 
                case VRTypes.eVRTypes.SS:
                case VRTypes.eVRTypes.UL:
                case VRTypes.eVRTypes.US:
                    string s = string.Format("Trying to use a int format as a byte[]...groupElement: {0}", groupElement);
                    throw new DicomException(s);
            }
            WriteTag(MyBuf, groupElement, implicitVr, bigEndian, data, vr);
        }

        public static void WriteTag(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement, string data, bool isNullOrEmptySkip, bool isNullOrEmptyWarn)
        {
            // With neither flag set, an empty or null string is still written as a zero-length
            // value.
            if (string.IsNullOrEmpty(data))
            {
                // Skip writing an empty tag and if skipping or not...
                //    Sometimes the client wants to say 'I don't have a valid value to write this Tag', so don't...
                if (isNullOrEmptySkip)
                {
                    CLogger.Log.Debug("DICOM skipping empty string...groupElement: {0}", groupElement);
                    return; // <<<<<
                }

                if (isNullOrEmptyWarn)
                {
                    CLogger.Log.Warn("DICOM attempt to write empty string...groupElement: {0}", groupElement);
                }
            }

            // When writing strings for data, make sure it isn't known to be a tag that's defined as having a number
            VRTypes.eVRTypes vr = VRDict.GetVRType(groupElement);
            switch (vr)
            {
                // These all reference number data
                case VRTypes.eVRTypes.SL:
                case VRTypes.eVRTypes.SS:
                case VRTypes.eVRTypes.UL:
                case VRTypes.eVRTypes.US:
                    string s = string.Format("Trying to use a int format as a string...groupElement: {0}", groupElement);
                    throw new DicomException(s);
            }

            if (data == null) data = "";

            // Strings are encoded as UTF-8, so a non-ASCII character adds more than one byte to
            // the value length.
            WriteTag(MyBuf, groupElement, implicitVr, bigEndian, Encoding.UTF8.GetBytes(data), vr);
        }

        public static void WriteTag(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement, string data, bool isNullOrEmptySkip)
        {
            WriteTag(MyBuf, implicitVr, bigEndian, groupElement, data, isNullOrEmptySkip, true);
        }

        public static void WriteTag(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement, string data)
        {
            WriteTag(MyBuf, implicitVr, bigEndian, groupElement, data, false, true);
        }

        /// <summary>
        /// Only SL, UL, SS and US are accepted; the value is written in 4 or 2 bytes, so for the
        /// 2-byte types only the low 16 bits of data are kept.
        /// </summary>
        public static void WriteTag(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement, int data)
        {
            VRTypes.eVRTypes vr = VRDict.GetVRType(groupElement);
            string desc = vr.ToString();
            int size;
            switch (vr)
            {
                case VRTypes.eVRTypes.SL: 
                case VRTypes.eVRTypes.UL:
                    size = 4;
                    break;
                case VRTypes.eVRTypes.SS: 
                case VRTypes.eVRTypes.US:
                    size = 2;
                    break;
                default:
                    string s = string.Format("Unknown data type int data: {0} groupElement: {1}", data, groupElement);
                    throw new DicomException(s);
            }

            WriteGroupElement(MyBuf, groupElement, bigEndian);

            // _IMPLICIT_VR
            if (implicitVr)
            {
                // 32bit length
                CDicomHelper.WriteInt4(MyBuf, (uint)size, bigEndian);
            }
            else
            {
                // _EXPLICIT_VR
                MyBuf.Write(new byte[] { (byte)desc[0] }); // Value representation...
                // Assumes the VR name is at least two characters; a shorter name throws here.
                MyBuf.Write(new byte[] { (byte)desc[1] }); // Value representation...
                
                // 16bit length
                CDicomHelper.WriteInt2(MyBuf, size, bigEndian);
            }

            // A negative int is cast to uint as its two's-complement bit pattern, e.g. -1 becomes
            // 0xFFFFFFFF.
            CDicomHelper.WriteIntN(MyBuf, (uint)data, size, bigEndian);
        }

        /// <summary>
        /// This shorthand always writes implicit VR in little-endian order.
        /// </summary>
        public static void WriteTag(CMyBuf MyBuf, TagId.eGroupElement groupElement, string data)
        {
            WriteTag(MyBuf, true, false, groupElement, data);
        }

        public static void WriteGroupElement(CMyBuf MyBuf, TagId.eGroupElement groupElement, bool bigEndian)
        {
            CDicomHelper.WriteInt2(MyBuf, (int)TagId.Group(groupElement), bigEndian);
            CDicomHelper.WriteInt2(MyBuf, (int)TagId.Element(groupElement), bigEndian);
        }

        /// <summary>
        /// Opens a sequence and its first item, both with undefined length; the caller must close
        /// them with WriteItemDelimiter and then WriteSequenceDelimiter.
        /// </summary>
        public static void WriteHeadSequence(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement)
        {
            WriteSequenceIntroducer(MyBuf, implicitVr, bigEndian, groupElement);
            WriteItemIntroducer(MyBuf, bigEndian);
        }

        public static void WriteSequenceIntroducer(CMyBuf MyBuf, bool implicitVr, bool bigEndian, TagId.eGroupElement groupElement)
        {
            // 'Sequence Introducer'
            WriteGroupElement(MyBuf, groupElement, bigEndian);

            if (!implicitVr)
            {
                MyBuf.WriteString("SQ"); // always _explicit VR
                CDicomHelper.WriteInt2(MyBuf, 0, bigEndian); // unused, 16bits
            }

            // All bits set marks an undefined length, so the sequence is ended by a delimiter
            // rather than a byte count.
            CDicomHelper.WriteInt4(MyBuf, UInt32.MaxValue, bigEndian); // undefined length
        }
        
        public static void WriteItemIntroducer(CMyBuf MyBuf, bool bigEndian)
        {
            WriteGroupElement(MyBuf, TagId.eGroupElement.ItemIntroducer, bigEndian);
            CDicomHelper.WriteInt4(MyBuf, UInt32.MaxValue, bigEndian); // undefined length
        }
        public static void WriteItemDelimiter(CMyBuf MyBuf, bool bigEndian)
        {
            WriteGroupElement(MyBuf, TagId.eGroupElement.ItemDelimiter, bigEndian);
            // Delimiters always carry a zero length and no value.
            CDicomHelper.WriteInt4(MyBuf, 0, bigEndian); // zero length
        }

        public static void WriteSequenceDelimiter(CMyBuf MyBuf, bool bigEndian)
        {
            WriteGroupElement(MyBuf, TagId.eGroupElement.SequenceDelimiter, bigEndian);
            CDicomHelper.WriteInt4(MyBuf, 0, bigEndian); // zero length
        }
    }
}
