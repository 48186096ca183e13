/*
 * Decodes the body of a data PDU into a flat table of DICOM tags keyed by tag name. Parse walks
 * the PDV items one by one, picks the encoding for each and hands its bytes to ParseTags, which
 * reads elements with CDataElement.ReadTag and recurses into sequence items. Tags found inside
 * sequences go into the same table as top-level tags. Callers then read values through getTag,
 * GetTagDataInt and GetTagDataString.
 */
using drabetia.share.utils;
using System;
using System.Collections;
using System.Collections.Generic;

namespace drabetia.share.dicom
{
    public class DataPduObject : PDUObject
    {
        public DataPduObject() :
            base(PDUType.DATA)
        {
        }

        private bool _implicitVr;
        public bool implicitVr
        {
            get
            {
                return _implicitVr;
            }
        }

        private bool _bigEndian;
        public bool bigEndian
        {
            get
            {
                return _bigEndian;
            }
        }

        /// <summary>
        /// Keyed by TagObject.TagName, so a lookup by number must go through the same conversion;
        /// Hashtable.Add throws ArgumentException on a repeated key.
        /// </summary>
        private Hashtable tags = new Hashtable();

        private void AddTag(TagObject tag)
        {
            tags.Add(tag.TagName(), tag);
        }

        private TagObject getTag(string tagName)
        {
            if (tags.ContainsKey(tagName))
            {
                return tags[tagName] as TagObject;
            }
            else
            {
                return null;
            }
        }

        public TagObject getTag(uint groupElement)
        {
            return getTag(TagObject.TagName(groupElement));
        }

        public TagObject getTag(TagId.eGroupElement groupElement)
        {
            return getTag((uint)groupElement);
        }

        /// <summary>
        /// Returns defaultResult when the tag is missing or holds no bytes, so an element that is
        /// present but empty reads the same as an absent one.
        /// </summary>
        public int GetTagDataInt(TagId.eGroupElement groupElement, int defaultResult)
        {
            TagObject t = getTag(groupElement);
            return (t == null || t.Length <= 0) ? defaultResult : t.ToInt();
        }
        public string GetTagDataString(TagId.eGroupElement groupElement, string defaultResult)
        {
            TagObject t = getTag(groupElement);
            return (t == null || t.Length <= 0) ? defaultResult : t.ToStringAsString();
        }

        /// <summary>
        /// Holds the header bytes of the last PDV parsed; when one buffer carries several PDVs, the
        /// earlier values are overwritten.
        /// </summary>
        private byte _lastPresentationContext;
        public byte lastPresentationContext
        {
            get
            {
                return _lastPresentationContext;
            }
        }

        private byte _lastFlags;
        public byte lastFlags
        {
            get
            {
                return _lastFlags;
            }
        }

        /// <summary>
        /// Each PDV is a 4-byte length, then a context byte, a flag byte and the element bytes. For
        /// example, a 20-byte buffer with a stored length of 16 passes the check, since 16 bytes
        /// remain after the length, and leaves 14 bytes of elements.
        /// </summary>
        public override void Parse(byte[] buffer, bool implicitVr, bool bigEndian)
        {
            this._implicitVr = implicitVr;
            this._bigEndian = bigEndian;
            int offset = 0;
            while (offset < buffer.Length)
            {
                uint pdvLength = CDicomHelper.ReadUInt32(buffer, ref offset, true);
                // A length under 2 cannot hold the two header bytes, and a length past the buffer
                // end cannot be read; both stop the parse with IndexOutOfRangeException.
                if (pdvLength < 2 || pdvLength > (uint)(buffer.Length - offset))
                {
                    CLogger.Log.Error("Invalid PDV item length {0} for Data PDU of {1} bytes", pdvLength, buffer.Length);
                    throw new IndexOutOfRangeException("PDV item length exceeds Data PDU size");
                }
                int length = (int)pdvLength;
                this._lastPresentationContext = buffer[offset++];
                this._lastFlags = buffer[offset++];
                length -= 2;

                CLogger.Log.Debug("Parse Data Frame({0}), Set({1}), flags({2}), presentation context({3}).", new object[] { buffer.Length, length, this._lastFlags.ToString("x1"), this._lastPresentationContext });
                bool implicitValueRepresentation, isBigEndian;

                // When bit 0 of the flag byte is set, the fragment is decoded as implicit VR
                // little endian whatever the negotiated encoding, as the DICOM standard requires
                // for command fragments; otherwise the settings passed in are used.
                if ((this._lastFlags & 0x01) == 0)
                {
                    implicitValueRepresentation = implicitVr;
                    isBigEndian = bigEndian;
                }
                else
                {
                    implicitValueRepresentation = true;
                    isBigEndian = false;
                }

                ParseTags(buffer, offset, length, implicitValueRepresentation, isBigEndian);

                offset += length;
            }
        }

        /// <summary>
        /// Returns the number of bytes consumed. Normally that is all of size; on a sequence
        /// delimiter it stops early and returns how far it got, which the caller adds to its own
        /// offset.
        /// </summary>
        private int ParseTags(byte[] buffer, int offset, int size, bool implicitVr, bool bigEndian)
        {
            int total = offset + size;
            VRTypes.eVRTypes VR;
            while (offset < total)
            {
                ushort group, element;
                uint groupElement, dataSize;
                CDataElement.ReadTag(buffer, ref offset, total, implicitVr, bigEndian, out group, out element, out groupElement, out VR, out dataSize);

                if (VR.Equals(VRTypes.eVRTypes.SQ))
                {
                    AddTag(new TagObject(bigEndian, groupElement, VR, buffer, offset, 0));
                    // An undefined length (uint.MaxValue), or one longer than what remains, makes
                    // the sequence run to the end of the current range.
                    int fragmentTotal = (dataSize == uint.MaxValue || dataSize > (uint)(total - offset)) ? total : (offset + (int)dataSize);

                    while (offset < fragmentTotal)
                    {
                        group = CDicomHelper.ReadUInt16(buffer, ref offset, bigEndian);
                        element = CDicomHelper.ReadUInt16(buffer, ref offset, bigEndian);
                        groupElement = TagId.GroupElement(group, element);
                        dataSize = CDicomHelper.ReadUInt32(buffer, ref offset, false);
                        if (groupElement == (uint)TagId.eGroupElement.SequenceDelimitationItem)
                        {
                            break;
                        }
                        if (
                            groupElement != (uint)TagId.eGroupElement.ItemDelimitationItem
                            &&
                            groupElement == (uint)TagId.eGroupElement.Item
                            )
                        {
                            // A recursive call parses the first item's contents over the rest of
                            // the sequence range, and then the loop exits; any later items are
                            // reached inside that call through the Item branch below.
                            offset += ParseTags(buffer, offset, fragmentTotal - offset, implicitVr, bigEndian);
                            break;
                        }
                    }
                }
                // Sequence delimiter tag
                else if (groupElement == (uint)TagId.eGroupElement.SequenceDelimitationItem)
                {
                    // Size minus the unread remainder gives the bytes consumed. For example, with
                    // offset 10 and size 100, total is 110, and a delimiter ending at offset 50
                    // returns 100 − 60 = 40.
                    return size - (total - offset);
                }
                else if (groupElement != (uint)TagId.eGroupElement.ItemDelimitationItem)
                    // Item
                    if (groupElement == (uint)TagId.eGroupElement.Item)
                    {
                        offset += ParseTags(buffer, offset, total - offset, implicitVr, bigEndian);
                    }

                    // Otherwise we're normal, so get the data
                    else
                    {
                        // A length that runs past the range is cut to what remains, so the offset
                        // never moves beyond total.
                        if (dataSize > (uint)(total - offset))
                        {
                            dataSize = (uint)(total - offset);
                        }

                        try
                        {
                            // Group length tags are only kept for the command group
                            if (group == 0 || element != 0)
                            {
                                AddTag(new TagObject(bigEndian, groupElement, VR,
                                       buffer, offset, (int)dataSize));
                            }
                        }
                        catch
                        {

                        }
                        offset += (int)dataSize;
                    }
            }

            return size;
        }

        /// <summary>
        /// Sorts by string key, so the listing follows the text form produced by TagName.
        /// </summary>
        public override void DumpLogInfoBody()
        {
            drabetia.share.utils.CLogger.Log.Debug("Data PDU:");
            List<string> keys = new List<string>();
            foreach (string key in tags.Keys)
            {
                keys.Add(key);
            }
            keys.Sort();
            foreach (string key in keys)
            {
                TagObject tag = tags[key] as TagObject;
                drabetia.share.utils.CLogger.Log.Debug("    Tag:{0},{1} {6} Len:{2}, VR:{3} {5}, Data:{4}",
                    tag.group.ToString("x4"), tag.element.ToString("x4"), tag.Length, tag.VR, tag.ToString(), drabetia.share.dicom.VRTypes.GetTypeName(tag.VR), tag.groupElement);
            }
        }
    }
}
