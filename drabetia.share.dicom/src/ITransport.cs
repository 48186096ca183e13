using System.Net.Sockets;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
	interface ITransport
	{
		/// <summary>
		/// This is the one member every transport exposes.
		/// </summary>
		bool isOpen { get; }
	} //end interface ITransport

} //end namespace drabetia.share.dicom
