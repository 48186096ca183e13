namespace drabetia.share.dicom.PDUItems
{
	/// <summary>
	/// static factory for instantiating specific types of PDUItems
	/// </summary>
	public static class PDUItemFactory
	{
		/// <summary>
		/// builds PDUItem specific object depending on item type
		/// </summary>
		/// <param name="itemType"> type of the pdu item: item bytes 0 - 2</param>
		/// <returns></returns>
        public static PDUItem GetInstance(PDUItemType itemType)
		{
            PDUItem item;
			// Types without a case, such as the implementation UID and version items, fall back to
			// a generic PDUItem with an empty body.
			switch (itemType)
			{
				case PDUItemType.ABSTRACT_SYNTAX:
                    item = new AbstractSyntax();
                    break;

				case PDUItemType.APPLICATION_CONTEXT:
                    item = new PDUApplicationContext();
                    break;

				case PDUItemType.PRESENTATION_CONTEXT_RQ:
                    item = new PresentationContextRQ();
                    break;

				case PDUItemType.PRESENTATION_CONTEXT_AC:
                    item = new PresentationContextAC();
                    break;

				case PDUItemType.USER_INFORMATION:
                    item = new UserInfo();
					break;

				case PDUItemType.MAXIMUM_LENGTH:
                    item = new MaximumLength();
                    break;

				case PDUItemType.TRANSFER_SYNTAX:
                    item = new PDUTransferSyntax();
                    break;

				default:
                    item = new PDUItem(itemType);
					break;
			}            
			return item;
		}
	} //end class
} //end namespace drabetia.share.dicom.PDUItems
