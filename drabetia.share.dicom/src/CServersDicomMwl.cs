/*
 * Holds the settings for a set of remote servers (DICOM, MWL, HL7 and RAW) and reads and writes
 * them through a serializable wrapper. The CServersDicomMwl constructor calls Load, which passes
 * OnVerify as a callback to the wrapper's Load. When that callback runs, it keeps the loaded
 * wrapper, starts an empty list for version zero or less, and makes sure the list is not null. The
 * Servers property reads and writes the wrapper's list. GetServer and the two LoadServers methods
 * pick servers from that list, and Save writes the same wrapper back to disk. Each server entry is
 * a plain settings record filled in by InitAll, InitDICOM and InitMWL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using drabetia.share.dicom.SR;
using drabetia.share.utils;

namespace drabetia.share.dicom
{
    /// <summary>
    /// Summary description for CServers.
    /// </summary>
    [Serializable]
    public class CServerDicomMwl
    {
        /// <summary>
        /// The names after the four main members are aliases with the same values, so parsing
        /// "MWL_SCP" gives MWL and parsing "FcrPortrait" gives HL7.
        /// </summary>
        public enum eServerType
        {
            DICOM,
            MWL,
            HL7,
            RAW,
            dicom = DICOM, MWL_SCP = MWL, FcrPortrait = HL7, ArchiveFCRdicom = RAW,
        }
        /// <summary>
        /// The four alias names map onto the two real values, so parsing "Network" or "IP" gives
        /// TCP, and parsing "FILE" gives File.
        /// </summary>
        public enum eTransportType
        {
            TCP,
            File,
            IP = TCP, Network = TCP, tcp = TCP, FILE = File,
        }

        /// <summary>
        /// Parsing ignores case. A null, empty or unknown value falls back to TCP instead of
        /// throwing.
        /// </summary>
        public static eTransportType ParseTransportType(string transportType)
        {
            try
            {
                // Enum.Parse also accepts numeric text. "1" gives File, and a number with no name
                // such as "5" is returned as (eTransportType)5 without going to the catch.
                return (eTransportType)Enum.Parse(typeof(eTransportType), transportType, true);
            }
            catch
            {
                return eTransportType.TCP;
            }
        }

        private string hL7Template;

        /// <summary>
        /// StationName is always reset to empty here, so set it after this call.
        /// </summary>
        public void InitAll(string name, bool enabled, eServerType ServerType, eTransportType transportType, string calledAE, string callingAE, List<CTransferSyntaxRec> transferSyntax, string ip, int port, Int64 TimeoutSeconds, string path)
        {
            // Only the identity and connection settings are set here. The DICOM and MWL options
            // keep their current values until InitDICOM or InitMWL is called.
            Name = name;
            Enabled = enabled;
            // The parameter has the same name as the property, so "this." is needed to reach the
            // property. The same holds for TimeoutSeconds and path below.
            this.ServerType = ServerType;

            TransportType = transportType;
            CalledAE = calledAE;
            CallingAE = callingAE;
            StationName = "";
            // The caller's list is stored by reference, so later changes to that list show up in
            // this server.
            TransferSyntax = transferSyntax;
            ipAddress = ip;

            ipPort = port;
            this.TimeoutSeconds = TimeoutSeconds;
            this.path = path;
        }

        /// <summary>
        /// FileFormatSR is always set to Default, whatever the arguments are. SendPDF, ExportXML,
        /// ImageFormatDicom and SendTypeImage are not changed by this method.
        /// </summary>
        public void InitDICOM(bool sendImage, bool sendSR, bool invertImage, bool IncludeWavesInSR, bool newSeriesInstanceUID, bool useStringForGender)
        {
            SendImage = sendImage;
            SendSR = sendSR;
            InvertImage = invertImage;
            FileFormatSR = CCodedEntryDictionary.FileFormatType.Default;
            this.IncludeWavesInSR = IncludeWavesInSR;
            this.NewSeriesInstanceUID = newSeriesInstanceUID;
            this.UseStringForGender = useStringForGender;
        }

        /// <summary>
        /// No Init method sets this field except InitAll, which clears it. It changes only through
        /// the StationName setter.
        /// </summary>
        string stationName;

        /// <summary>
        /// The day counts are stored even when their On flag is false, so turning a flag back on
        /// brings back the earlier count.
        /// </summary>
        public void InitMWL(bool daysBackOn, bool daysForwardOn, int numDaysBack, int numDaysForward,
            string modality, string scheduledAETitle, bool requestedProcedureDescriptionOn, string requestedProcedureDescription,
            string scheduledProcedureStepDescription)
        {
            this.DaysBackOn = daysBackOn;
            this.DaysForwardOn = daysForwardOn;
            this.NumDaysBack = numDaysBack;
            this.NumDaysForward = numDaysForward;
            this.Modality = modality;
            this.ScheduledAETitle = scheduledAETitle;
            this.RequestedProcedureDescriptionOn = requestedProcedureDescriptionOn;
            this.RequestedProcedureDescription = requestedProcedureDescription;
            this.ScheduledProcedureStepDescription = scheduledProcedureStepDescription;
        }

        public string Name { get { return _Name; } set { _Name = value; } }
        public eServerType ServerType { get { return _ServerType; } set { _ServerType = value; } }
        public bool Enabled { get { return _Enabled; } set { _Enabled = value; } }
        public eTransportType TransportType { get { return _TransportType; } set { _TransportType = value; } }
        public string CalledAE { get { return _CalledAE; } set { _CalledAE = value; } }
        public string CallingAE { get { return _CallingAE; } set { _CallingAE = value; } }
        public string StationName { get { return stationName; } set { stationName = value; } }
        public string ipAddress { get { return _ipAddress; } set { _ipAddress = value; } }
        public int ipPort { get { return _ipPort; } set { _ipPort = value; } }
        public Int64 TimeoutSeconds { get { return _TimeoutSeconds; } set { _TimeoutSeconds = value; } }
        /// <summary>
        /// The timeout is derived from the seconds value, so 30 seconds gives 30000 ms.
        /// </summary>
        public Int64 TimeoutMilliSeconds { get { return TimeoutSeconds * 1000; } }
        public string path { get { return _path; } set { _path = value; } }

        public List<CTransferSyntaxRec> TransferSyntax { get { return _TransferSyntax; } set { _TransferSyntax = value; } }
        public bool SendImage { get { return _SendImage; } set { _SendImage = value; } }
        public bool SendSR { get { return _SendSR; } set { _SendSR = value; } }
        public bool SendPDF { get { return _SendPDF; } set { _SendPDF = value; } }
        public bool ExportXML { get { return _ExportXML; } set { _ExportXML = value; } }
        public bool InvertImage { get { return _InvertImage; } set { _InvertImage = value; } }
        public CCodedEntryDictionary.FileFormatType FileFormatSR { get { return this.fileFormatSR; } set { this.fileFormatSR = value; } }
        public eBitmapEncoder ImageFormatDicom { get { return this.imageFormatDicom; } set { this.imageFormatDicom = value; } }
        public DicomUid.eSupportedSOPClass SendTypeImage { get { return this.sendTypeImage; } set { this.sendTypeImage = value; } }
        public bool IncludeWavesInSR { get { return _IncludeWavesInSR; } set { _IncludeWavesInSR = value; } }
        public bool NewSeriesInstanceUID { get { return _NewSeriesInstanceUID; } set { _NewSeriesInstanceUID = value; } }
        public bool UseStringForGender { get { return this.useStringForGender; } set { this.useStringForGender = value; } }
        public bool UseMwlForStudyDescription { get { return this.useMwlForStudyDescription; } set { this.useMwlForStudyDescription = value; } }
        public string StudyDescriptionPrifix { get { return this.studyDescriptionPrifix; } set { this.studyDescriptionPrifix = value; } }

        public bool DaysBackOn { get { return _DaysBackOn; } set { _DaysBackOn = value; } }
        public bool DaysForwardOn { get { return _DaysForwardOn; } set { _DaysForwardOn = value; } }
        public int NumDaysBack { get { return _NumDaysBack; } set { _NumDaysBack = value; } }
        public int NumDaysForward { get { return _NumDaysForward; } set { _NumDaysForward = value; } }
        public string Modality { get { return _Modality; } set { _Modality = value; } }
        public string ScheduledAETitle { get { return _ScheduledAETitle; } set { _ScheduledAETitle = value; } }
        public bool RequestedProcedureDescriptionOn { get { return _RequestedProcedureDescriptionOn; } set { _RequestedProcedureDescriptionOn = value; } }
        public string RequestedProcedureDescription { get { return _RequestedProcedureDescription; } set { _RequestedProcedureDescription = value; } }
        public string ScheduledProcedureStepDescription { get { return _ScheduledProcedureStepDescription; } set { _ScheduledProcedureStepDescription = value; } }
        /// <summary>
        /// StudyType is an alias that reads and writes the same field as
        /// ScheduledProcedureStepDescription.
        /// </summary>
        public string StudyType { get { return this.ScheduledProcedureStepDescription; } set { this.ScheduledProcedureStepDescription = value; } }

        /// <summary>
        /// These public fields are also the storage behind UseMwlForStudyDescription and
        /// StudyDescriptionPrifix, so writing either the field or the property changes the same
        /// value.
        /// </summary>
        public bool useMwlForStudyDescription;
        public string studyDescriptionPrifix;

        public string HL7Template { get { return hL7Template; } set { hL7Template = value; } }

        private string _Name;
        private eServerType _ServerType;
        private bool _Enabled;
        private eTransportType _TransportType;

        private string _CalledAE;
        private string _CallingAE;

        private string _ipAddress;
        private int _ipPort;

        private Int64 _TimeoutSeconds;

        private string _path;

        private List<CTransferSyntaxRec> _TransferSyntax;
        private bool _SendImage;
        private bool _SendSR;
        private bool _SendPDF;
        private bool _ExportXML;
        private bool _InvertImage;
        private CCodedEntryDictionary.FileFormatType fileFormatSR;
        private eBitmapEncoder imageFormatDicom;
        private DicomUid.eSupportedSOPClass sendTypeImage;
        private bool _IncludeWavesInSR;
        private bool _NewSeriesInstanceUID;
        private bool useStringForGender;

        private bool _DaysBackOn;
        private bool _DaysForwardOn;
        private int _NumDaysBack;
        private int _NumDaysForward;
        private string _Modality;
        private string _ScheduledAETitle;
        private bool _RequestedProcedureDescriptionOn;
        private string _RequestedProcedureDescription;
        private string _ScheduledProcedureStepDescription;
    }

    /// <summary>
    /// Loading happens in the constructor. After that, Servers and every method that uses it depend
    /// on what OnVerify stored.
    /// </summary>
    public class CServersDicomMwl
    {
        public CServersDicomMwl(string pathFileName) { Load(pathFileName); }

        public void Load(string pathFileName)
        {
            // The value Load returns is not kept. The wrapper reaches this object only through the
            // OnVerify callback.
            CServersDicomMwl_Serializable.Load(pathFileName, OnVerify);
        }

        /// <summary>
        /// Names are compared without regard to case, and the first match wins. A null or blank
        /// name, or a missing list, returns null.
        /// </summary>
        public CServerDicomMwl GetServer(string name)
        {
            if ((Servers != null) && !string.IsNullOrWhiteSpace(name))
            {
                // Both sides are upper-cased before comparing, so "pacs" finds a server named
                // "PACS".
                name = name.ToUpper();
                foreach (CServerDicomMwl server in Servers)
                {
                    if (server.Name.ToUpper().Equals(name))
                        return server;
                }
            }

            return null;
        }

        /// <summary>
        /// Nothing is written unless Load produced a serializable object.
        /// </summary>
        public void Save(string pathFileName)
        {
            if (thisSerializable != null)
            {
                thisSerializable.Save(pathFileName);
            }

        }

        /// <summary>
        /// This returns every server whose type is not MWL, so DICOM, HL7 and RAW servers are all
        /// included.
        /// </summary>
        public List<CServerDicomMwl> LoadServersDicom(bool returnAll)
        {
            return LoadServers(returnAll, false, CServerDicomMwl.eServerType.MWL);
        }

        /// <summary>
        /// This returns only MWL servers.
        /// </summary>
        public List<CServerDicomMwl> LoadServersMWL(bool returnAll)
        {
            return LoadServers(returnAll, true, CServerDicomMwl.eServerType.MWL);
        }

        /// <summary>
        /// When includeServerType is true, only servers of the given type are kept. When it is
        /// false, only servers of any other type are kept. Example: A is an enabled DICOM server
        /// and B is a disabled MWL server. LoadServersMWL(false) gives an empty list,
        /// LoadServersMWL(true) gives [B], and LoadServersDicom(false) gives [A].
        /// </summary>
        private List<CServerDicomMwl> LoadServers(bool returnAll, bool includeServerType, CServerDicomMwl.eServerType ServerType)
        {
            List<CServerDicomMwl> localServers = new List<CServerDicomMwl>();

            if (Servers != null)
            {
                foreach (CServerDicomMwl server in Servers)
                {
                    // When returnAll is true, disabled servers are included as well.
                    if (returnAll || server.Enabled)
                    {
                        // The server type is checked only after the enabled test has passed.
                        if ((includeServerType && server.ServerType == ServerType) || (!includeServerType && server.ServerType != ServerType))
                        {
                            localServers.Add(server);
                        }
                    }
                }
            }

            // A new list is returned on each call, and it is never null. It holds the same server
            // objects as Servers, so editing an entry changes the stored settings.
            return localServers;
        }

        /// <summary>
        /// Verify all the data exist, and is valid.
        /// Create data as needed
        /// </summary>
        public void VerifyData()
        {
            // An existing list is kept as it is. A new empty list is made only when none was
            // loaded.
            if (Servers == null)
            {
                Servers = new ObservableCollection<CServerDicomMwl>();
            }
        }

        public void InitDefaults()
        {
            // Unlike VerifyData, this replaces the list even when it already holds servers.
            Servers = new ObservableCollection<CServerDicomMwl>();
        }

        CServersDicomMwl_Serializable thisSerializable;
        private void OnVerify(CSerialize serialize, int version)
        {
            // If the callback gets some other CSerialize type, "as" gives null and the method
            // returns early. In that case Servers cannot be used.
            thisSerializable = serialize as CServersDicomMwl_Serializable;

            if (thisSerializable == null)
                return;

            // A version of zero or less is treated as having no saved data, so the list starts
            // empty.
            if (version <= 0)
            {
                InitDefaults();
            }

            //verify all data
            VerifyData();
        }

        /// <summary>
        /// This property is valid only after OnVerify has stored the loaded object. Before that,
        /// any access throws a null reference exception.
        /// </summary>
        public ObservableCollection<CServerDicomMwl> Servers { get { return thisSerializable.Servers; } set { thisSerializable.Servers = value; } }
    }

    /// <summary>
    /// This is the object that is actually saved and loaded. The outer CServersDicomMwl only holds
    /// a reference to it and exposes its list.
    /// </summary>
    [Serializable]
    internal class CServersDicomMwl_Serializable : CSerialize
    {
        /// <summary>
        /// This calls the generic base Load with this type as the type argument, and passes the
        /// verify callback on to it.
        /// </summary>
        public static CServersDicomMwl_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify) { return Load<CServersDicomMwl_Serializable>(pathFileName, onVerify); }

        /// <summary>
        /// Raising this value changes the version passed to OnVerify for files saved at an older
        /// version.
        /// </summary>
        public override int versionCurrent()
        {
            return 1;
        }

        /// <summary>
        /// The object passes itself to the base Save, so the Servers list is written along with it.
        /// </summary>
        internal void Save(string pathFileName)
        {
            Save(pathFileName, this);
        }

        /// <summary>
        /// This is a public field, not a property. It stays null until loaded data or VerifyData
        /// fills it.
        /// </summary>
        public ObservableCollection<CServerDicomMwl> Servers;
    }
}
