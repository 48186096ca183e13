namespace drabetia.share.dicom.PDUItems
{
	/// <summary>
	/// DICOM Maximum Length subitem
	/// </summary>
	public class MaximumLength : PDUItemInt4
	{
		public MaximumLength()
			: base(PDUItemType.MAXIMUM_LENGTH)
		{
		} //end constructor

		/// <summary>
		/// The length is written as four big-endian bytes.
		/// </summary>
		public MaximumLength(uint maximumLength)
			: this()
		{
			this.maximumLength = maximumLength;
		}

		public uint maximumLength 
		{
			get { return _data; }
			set { _data = value; }
		}
	} //end class MaximumLength
} //end namespace drabetia.share.dicom.PDUItems
