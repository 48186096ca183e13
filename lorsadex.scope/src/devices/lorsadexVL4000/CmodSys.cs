/*
 * Handles system frames from the sync stream. Echo frames are accepted without parsing. A version
 * response carries a 16-bit subtype followed by a string, which becomes the device version or the
 * model, or is parsed as the serial number. Parsing the serial sets DeviceFlags, which CModPVR
 * reads to choose its ADC scale, and splits the value into right and left serial text. Any other
 * frame command returns -1.
 */
using System;

using drabetia.share.utils;


namespace lorsadex.scope.devices.lorsadexVL4000{
  /////////////////////////////////////
  internal class CModSys : CModuleSys, IModVL4000{
    private CSyncStreamVL syncStream;
    /////////////////////////////////////
    public CModSys(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice){
      this.syncStream = syncStream;
    }
    /////////////////////////////////////
    void IModVL4000.RequestInfo(){
    }
    /////////////////////////////////////
    void SerialFormat(string serial){
      // Both start empty so that the finally block still calls SetSerial, with empty text, if the
      // hex parse throws; DeviceFlags keeps its old value in that case.
      string right = string.Empty;
      string left = string.Empty;
      //================================
      try{
        parentMedDevice.DeviceFlags = Convert.ToUInt64(serial, 16);
        UInt64 v = parentMedDevice.DeviceFlags;
        // For 0x0000000100020003, s0 to s3 are "0003", "0002", "0001", "0000", giving right "0002
        // 0003" and left "0000 0001".
        string s0 = string.Format("{0:X4}", v & 0xffff);
        v >>= 16;
        string s1 = string.Format("{0:X4}", v & 0xffff);
        v >>= 16;
        string s2 = string.Format("{0:X4}", v & 0xffff);
        v >>= 16;
        string s3 = string.Format("{0:X4}", v & 0xffff);
        right = string.Format("{0} {1}", s1, s0);
        left = string.Format("{0} {1}", s3, s2);
        // If the low 32 bits are all ones, the high half is shown as the right serial and the left
        // one is left empty.
        if (right == "FFFF FFFF"){
          right = left;
          left = string.Empty;
        }
      }
      catch (System.Exception e){
        CLogger.Log.Error(e);
      }
      finally{
        parentMedDevice.SetSerial(right, left);
      }
    }//SerialFormat
    /////////////////////////////////////
    int IModVL4000.ProcessFrame(){
      ///////////////////////////
      switch ((CSyncStreamVL.eCommand)syncStream.frameCommand){
        case CSyncStreamVL.eCommand.CmdEcho:
          break;
        case CSyncStreamVL.eCommand.CmdVersionResp:
          syncStream.ParseBegin();
          // Unknown subtypes do nothing and still return 0.
          switch ((CSyncStreamVL.eSubVersion)syncStream.ParseInt16()){
            case CSyncStreamVL.eSubVersion.CmdVersion:
              parentMedDevice.Version = syncStream.ParseString();
              break;
            case CSyncStreamVL.eSubVersion.CmdSerial:
              SerialFormat(syncStream.ParseString());
              break;
            case CSyncStreamVL.eSubVersion.CmdPart:
              parentMedDevice.Model = syncStream.ParseString();
              break;
          }
          break;
        default:
          return -1;
      }
      return 0;
      ///////////////////////////
    }
    /////////////////////////////////////
  }//CModSys
}//lorsadex.scope.devices.lorsadexVL4000
