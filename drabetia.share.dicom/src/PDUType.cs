/*
 * PDU type codes; PDATA shares DATA's value, so both names compare equal.
 */
namespace drabetia.share.dicom
{
	public enum PDUType
	{
		ASSOC_REQUEST = 0x01,
		ASSOC_RESPONSE = 0x02,
		ASSOC_REJ = 0x03,
		DATA = 0x04,
		PDATA = DATA,
		RELEASE_REQUEST = 0x05,
		RELEASE_RESPONSE = 0x06,
		ABORT = 0x07
	}
} //end namespace drabetia.share.dicom
