namespace drabetia.share.dicom.PDUItems
{
	/// <summary>
	/// dicom user information block
	/// </summary>
	public class UserInfo : PDUItem
	{
		public UserInfo()
			: base(PDUItemType.USER_INFORMATION)
		{		
		} //end constructor

		public void addMaximumLength(MaximumLength max)
		{
			subItems.Add(max);
		}

		public override void parseData(byte[] data, int offset, int size)
		{
			//store any subitems in the list
			ParseSubItems(data, offset, size);			
		}
	} //end class UserInfo
} //end namespace drabetia.share.dicom.PDUItems
