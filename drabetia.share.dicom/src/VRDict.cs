/*
 * Maps each tag in the program's DICOM tag enumeration to its value representation, so that a
 * parser can choose how to read an element's value from its tag alone. The static constructor
 * fills the table once and then checks it against every member of the enumeration. If any member
 * has no entry, it is logged and type initialization fails, so the gap shows up on first use and
 * not in the middle of a parse. After that, GetVRType is the only public entry point: it returns
 * the stored value representation, or logs a warning and returns NotValid for a tag with no entry.
 */
using drabetia.share.utils;
using System;
using System.Collections.Generic;


namespace drabetia.share.dicom;
/// <summary>
/// A static lookup with no instance state, where every call shares the one table built during type
/// initialization. If the static constructor throws, the runtime wraps the error in a
/// TypeInitializationException, and every later access to this class fails the same way. So a
/// single missing entry makes the whole class unusable, not just that tag.
/// </summary>
public static class VRDict
{

  /// <summary>
  /// The table from tag to value representation. It is assigned only in BuildVRTypes and read only
  /// through GetVRType, and it stays null until BuildVRTypes has run.
  /// </summary>
  private static Dictionary<TagId.eGroupElement, VRTypes.eVRTypes> _vrTypes;

  /// <summary>
  /// Runs once, before the first access to GetVRType. Build must come before Verify: verification
  /// goes through GetVRType, which reads _vrTypes, and while the field is still null ContainsKey
  /// would throw a NullReferenceException instead of reporting the missing tags.
  /// </summary>
  static VRDict()
  {
    BuildVRTypes();
    VerifyVRTypes();
  }

  /// <summary>
  /// Walks every value of the tag enumeration and flags each one for which GetVRType yields the
  /// zero value of the value representation enumeration. Because the test is against zero, a tag
  /// explicitly mapped to whichever value representation has underlying value zero is flagged as
  /// missing too.
  /// </summary>
  private static void VerifyVRTypes()
  {
    // The result is collected across the whole loop instead of throwing at the first miss, so
    // every missing tag is logged before initialization is aborted.
    bool missing = false;
    foreach (var ge in Enum.GetValues(typeof(TagId.eGroupElement)))
    {
      // For a tag absent from the table, GetVRType logs its own warning first, so each gap
      // produces two log entries: that warning, then the fatal entry below.
      if (GetVRType((TagId.eGroupElement)ge) == 0)
      {
        // Formatting the boxed enumeration value with {0} prints the member's name, so the log
        // names the tag that needs a line in BuildVRTypes.
        string s = string.Format("Missing vrType in dict for: {0}", ge);
        CLogger.Log.Fatal(s);
        missing = true;
      }
    }
    // Thrown only after the whole enumeration has been checked. Callers see it wrapped in a
    // TypeInitializationException on their first use of the class.
    if (missing) throw new NotImplementedException();
  }

  /// <summary>
  /// Fills the table with one explicit Add per tag. Dictionary.Add throws ArgumentException on a
  /// repeated key, so listing a tag twice, or having two enumeration names with the same underlying
  /// value, stops type initialization before verification runs. Each new member of the tag
  /// enumeration needs a matching line here, or VerifyVRTypes fails.
  /// </summary>
  private static void BuildVRTypes()
  {
    _vrTypes = new Dictionary<TagId.eGroupElement, VRTypes.eVRTypes>();
    // Command-set tags come first. The order of the Add calls has no effect on lookups and only
    // groups related tags for readers.
    _vrTypes.Add(TagId.eGroupElement.GroupLength, VRTypes.eVRTypes.UL);
    _vrTypes.Add(TagId.eGroupElement.AffectedSOPClassUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.CommandField, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.MessageID, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.MessageIDResponse, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.Priority, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.DataSetType, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.Status, VRTypes.eVRTypes.US);
    // OffendingElement and AttributeIdentifierList use AT, the value representation for attribute
    // tags, so their values hold tags rather than text.
    _vrTypes.Add(TagId.eGroupElement.OffendingElement, VRTypes.eVRTypes.AT);
    _vrTypes.Add(TagId.eGroupElement.ErrorComment, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.ErrorID, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.AffectedSOPInstanceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.EventTypeID, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.AttributeIdentifierList, VRTypes.eVRTypes.AT);
    _vrTypes.Add(TagId.eGroupElement.ActionTypeID, VRTypes.eVRTypes.US);
    // File meta information tags. FileMetaInformationVersion and PrivateInformation are OB, so
    // their values are treated as raw bytes.
    _vrTypes.Add(TagId.eGroupElement.GroupLengthFile, VRTypes.eVRTypes.UL);
    _vrTypes.Add(TagId.eGroupElement.FileMetaInformationVersion, VRTypes.eVRTypes.OB);
    _vrTypes.Add(TagId.eGroupElement.MediaStorageSOPClassUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.MediaStorageSOPInstanceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.TransferSyntaxUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.ImplementationClassUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.ImplementationVersionName, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.SourceApplicationEntityTitle, VRTypes.eVRTypes.AE);
    _vrTypes.Add(TagId.eGroupElement.PrivateInformationCreatorUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.PrivateInformation, VRTypes.eVRTypes.OB);
    _vrTypes.Add(TagId.eGroupElement.LengthToEnd, VRTypes.eVRTypes.UL);
    // Data set attributes start here. Date, time and date-time tags map to DA, TM and DT, which
    // decides how their text is interpreted.
    _vrTypes.Add(TagId.eGroupElement.SpecificCharSet, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ImageType, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.InstanceCreationDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.InstanceCreationTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.InstanceCreatorUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.SOPClassUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.SOPInstanceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.StudyDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.SeriesDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.AcquisitionDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.ContentDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.AcquisitionDateTime, VRTypes.eVRTypes.DT);

    _vrTypes.Add(TagId.eGroupElement.StudyTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.SeriesTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.AcquisitionTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.ContentTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.AccessionNumber, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.Modality, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ConversionType, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.Manufacturer, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.InstitutionName, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.InstitutionAddress, VRTypes.eVRTypes.ST);
    // SQ marks a tag whose value holds nested items instead of a single value.
    _vrTypes.Add(TagId.eGroupElement.InstitutionCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferringPhysiciansName, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.CodeValue, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.CodeSchemeDesignator, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.CodeSchemeVersion, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.CodeMeaning, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.MappingResource, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.CodeSchemeUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.ContextIdentifier, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.CodeSchemeIdentificationSeq, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ResponsibleOrganization, VRTypes.eVRTypes.ST);
    _vrTypes.Add(TagId.eGroupElement.MappingResourceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.MappingResourceName, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.StationName, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.StudyDescription, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.InstitutionalDepartmentName, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.NameOfPhysicianReadingStudy, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.OperatorsName, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.ManufacturersModelName, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.ReferencedResultsSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedStudySequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedPerformedProcedureStepSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedSeriesSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedPatientSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedVisitSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedOverlaySequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedWaveformSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedImageSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedCurveSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedInstanceSequence, VRTypes.eVRTypes.SQ);

    _vrTypes.Add(TagId.eGroupElement.ReferencedRealWorldValueMappingInstanceSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ReferencedSOPClassUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.ReferencedSOPInstanceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.SOPClassesSupported, VRTypes.eVRTypes.UI);
    // Numbers stored as strings use IS for integers and DS for decimals: ReferencedFrameNumber
    // here, and PatientSize and WindowCenter below.
    _vrTypes.Add(TagId.eGroupElement.ReferencedFrameNumber, VRTypes.eVRTypes.IS);
    _vrTypes.Add(TagId.eGroupElement.PatientName, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.PatientID, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.IssuerOfPatientID, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.PatientDOB, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.PatientTOB, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.PatientSex, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.PatientID_Other, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.PatientAge, VRTypes.eVRTypes.AS);
    _vrTypes.Add(TagId.eGroupElement.PatientSize, VRTypes.eVRTypes.DS);
    _vrTypes.Add(TagId.eGroupElement.PatientWeight, VRTypes.eVRTypes.DS);
    _vrTypes.Add(TagId.eGroupElement.MedicalAlerts, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.Allergies, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.SmokingStatus, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.PatientHistoryAdditional, VRTypes.eVRTypes.LT);
    _vrTypes.Add(TagId.eGroupElement.PregnancyStatus, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.PatientComments, VRTypes.eVRTypes.LT);
    _vrTypes.Add(TagId.eGroupElement.DeviceSerialNumber, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.SoftwareVersion, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.VideoImageFormatAcquired, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.DigitalImageFormatAcquired, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.StudyInstanceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.SeriesInstanceUID, VRTypes.eVRTypes.UI);
    _vrTypes.Add(TagId.eGroupElement.StudyID, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.SeriesNumber, VRTypes.eVRTypes.IS);
    _vrTypes.Add(TagId.eGroupElement.AcquisitionNumber, VRTypes.eVRTypes.IS);
    _vrTypes.Add(TagId.eGroupElement.InstanceNumber, VRTypes.eVRTypes.IS);
    _vrTypes.Add(TagId.eGroupElement.PatientOrientation, VRTypes.eVRTypes.CS);
    // Image geometry and pixel layout tags are binary US values, not strings.
    _vrTypes.Add(TagId.eGroupElement.SamplesPerPixel, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.PhotometricInterpretation, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.PlanarConfiguration, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.Rows, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.Cols, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.Planes, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.BitsAllocated, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.BitsStored, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.HighBit, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.PixelRepresentation, VRTypes.eVRTypes.US);
    _vrTypes.Add(TagId.eGroupElement.BurnedInAnnotation, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.RecognizableVisualFeatures, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.WindowCenter, VRTypes.eVRTypes.DS);
    _vrTypes.Add(TagId.eGroupElement.WindowWidth, VRTypes.eVRTypes.DS);
    _vrTypes.Add(TagId.eGroupElement.RequestingPhysicianIdentificationSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.RequestingPhysician, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.RequestedProcedureDescription, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.RequestedContrastAgent, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.RequestedProcedureCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.StudyComments, VRTypes.eVRTypes.LT);
    _vrTypes.Add(TagId.eGroupElement.AdmissionID, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.AdmissionDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.SpecialNeeds, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.CurrentPatientLocation, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.PatientsInstitutionResidence, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.PatientState, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.SchedAETitle, VRTypes.eVRTypes.AE);
    _vrTypes.Add(TagId.eGroupElement.SchedProcedureStepStartDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.SchedProcedureStepStartTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.SchedProcedureStepEndDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.SchedProcedureStepEndTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.ScheduledPerformingPhysicianName, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.ScheduledProcedureStepDescription, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.ScheduledProtocolCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ScheduledProcedureStepID, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.ScheduledStationName, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.SchedProcedureStepLocation, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.PreMedication, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.ScheduledProcedureStepStatus, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ScheduledProcedureStepSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.CommentsOnScheduledProcedureStep, VRTypes.eVRTypes.LT);
    _vrTypes.Add(TagId.eGroupElement.MeasurementUnitCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.RequestedProcedureID, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.RequestedProcedurePriority, VRTypes.eVRTypes.SH);
    _vrTypes.Add(TagId.eGroupElement.PatientTransportArrangements, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.ConfidentialityConstraintOnPatientDataDescription, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.RelationshipType, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ValueType, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ConceptNameCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ContinuityOfContent, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ValueDateTime, VRTypes.eVRTypes.DT);
    _vrTypes.Add(TagId.eGroupElement.ValueDate, VRTypes.eVRTypes.DA);
    _vrTypes.Add(TagId.eGroupElement.ValueTime, VRTypes.eVRTypes.TM);
    _vrTypes.Add(TagId.eGroupElement.ValuePersonName, VRTypes.eVRTypes.PN);
    _vrTypes.Add(TagId.eGroupElement.ValueUID, VRTypes.eVRTypes.UI);
    // ValueText is UT, the unlimited text type, unlike the shorter ST and LT used for other
    // free-text tags.
    _vrTypes.Add(TagId.eGroupElement.ValueText, VRTypes.eVRTypes.UT);

    _vrTypes.Add(TagId.eGroupElement.ConceptCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.MeasuredValueSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ValueNumeric, VRTypes.eVRTypes.DS);
    _vrTypes.Add(TagId.eGroupElement.PerformedProcedureCodeSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.CompletionFlag, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.VerificationFlag, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.ContentTemplateSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.ContentSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.TemplateIdentifier, VRTypes.eVRTypes.CS);
    _vrTypes.Add(TagId.eGroupElement.DocumentTitle, VRTypes.eVRTypes.ST);
    // EncapsulatedDocument is OB, so the embedded document stays raw bytes. Its length tag, a few
    // lines down, is UL.
    _vrTypes.Add(TagId.eGroupElement.EncapsulatedDocument, VRTypes.eVRTypes.OB);
    _vrTypes.Add(TagId.eGroupElement.MIME_Type, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.SourceInstanceSequence, VRTypes.eVRTypes.SQ);
    _vrTypes.Add(TagId.eGroupElement.MIME_Types, VRTypes.eVRTypes.LO);
    _vrTypes.Add(TagId.eGroupElement.EncapsulatedDocumentLength, VRTypes.eVRTypes.UL);
    // PixelData is always reported as OB: the lookup key is the tag alone, so the result cannot
    // depend on bit depth or transfer syntax.
    _vrTypes.Add(TagId.eGroupElement.PixelData, VRTypes.eVRTypes.OB);


    // Item, delimiter and Reserved tags are mapped to UN so that verification finds an entry for
    // them.
    _vrTypes.Add(TagId.eGroupElement.ItemIntroducer, VRTypes.eVRTypes.UN);
    _vrTypes.Add(TagId.eGroupElement.ItemDelimiter, VRTypes.eVRTypes.UN);
    _vrTypes.Add(TagId.eGroupElement.SequenceDelimiter, VRTypes.eVRTypes.UN);
    _vrTypes.Add(TagId.eGroupElement.Reserved, VRTypes.eVRTypes.UN);


  }

  /// <summary>
  /// Returns the value representation stored for the tag. For an unknown tag it logs the group and
  /// element and returns NotValid instead of throwing, so the caller must handle the error. The
  /// first call triggers the static constructor and can therefore throw TypeInitializationException
  /// if the table is incomplete.
  /// </summary>
  public static VRTypes.eVRTypes GetVRType(TagId.eGroupElement groupElement)
  {

    // Membership is checked before indexing because the indexer throws KeyNotFoundException for an
    // absent key.
    if (_vrTypes.ContainsKey(groupElement))
    {
      return _vrTypes[groupElement];
    }
    // Group and element are each printed as four lowercase hex digits. For example, a group of
    // 0x28 and an element of 0x10 appear as (0028,0010).
    CLogger.Log.Warn(string.Format("group,element ({0},{1}) not found, Parse error most likely to follow",
      TagId.Group(groupElement).ToString("x4"), TagId.Element(groupElement).ToString("x4")));
    // NotValid is the value callers must test for. This path never adds the tag to the table, so
    // every later lookup of the same tag logs the warning again.
    return VRTypes.eVRTypes.NotValid;

  }
}
