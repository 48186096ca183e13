/*
 * Item-type codes written as the first header byte and read back by ParseSubItems;
 * DEFAULT_PDU_ITEM casts to byte 0xFF.
 */
namespace drabetia.share.dicom.PDUItems
{
	public enum PDUItemType
	{
		DEFAULT_PDU_ITEM = -1,
		APPLICATION_CONTEXT = 0x10,
		PRESENTATION_CONTEXT_RQ = 0x20,
		PRESENTATION_CONTEXT_AC = 0x21,
		ABSTRACT_SYNTAX = 0x30,
		TRANSFER_SYNTAX = 0x40,
		USER_INFORMATION = 0x50,
		MAXIMUM_LENGTH = 0x51,
        ImplementationClassUID = 0x52,
		ImplementationVersionName = 0x55
	} //end enum PDUItemType
} //end namespace drabetia.share.dicom.PDUItems
