/*
 * Handles system frames. Echo frames are accepted without parsing. Version responses carry a
 * sub-type that sets the parent's version string, its serial numbers together with its 64-bit
 * device flags, or its model. When the model text contains "Rev D7", the parent is marked as
 * RevD7, which CModRaw uses to choose its ADC reference voltage.
 */
using lorsadex.data.scope.wave;
using lorsadexVL.COM;
using drabetia.share.utils;

using System;


namespace lorsadex.scope.devices.lorsadexVL4000
    {
    internal class CModSys : CModuleSys, IModVL4000
        {
        private CSyncStreamVL syncStream;


        public CModSys(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
            {
            this.syncStream = syncStream;
            }


        void IModVL4000.RequestInfo()
            {
            }


        /// <summary>
        /// Parses the hex serial into DeviceFlags and splits it into 16-bit groups from low to high
        /// as p, n, o and m. Right gets "n p", the low 32 bits, and Left gets "m o", the high 32
        /// bits. For "00000001000A000B", Right is "000A 000B" and Left is "0000 0001". If Right is
        /// all ones, Left moves into Right. If parsing fails, the error is logged, DeviceFlags
        /// keeps its previous value, and SetSerial still runs with neither string filled.
        /// </summary>
        void SerialFormat(string serial)
            {
            string Right = string.Empty;
            string Left = string.Empty;
            

            try
                {
                parentMedDevice.DeviceFlags = Convert.ToUInt64(serial, 16);

                ulong v = parentMedDevice.DeviceFlags;
                string p = $"{(v & 0xFFFF):X4}"; v >>= 16;
                string n = $"{(v & 0xFFFF):X4}"; v >>= 16;

                string o = $"{(v & 0xFFFF):X4}"; v >>= 16;
                string m = $"{(v & 0xFFFF):X4}"; v >>= 16;

                Right = $"{n} {p}";
                Left = $"{m} {o}";
                if (Right == "FFFF FFFF" || Right == "7FFF FFFF")
                    {
                    Right = Left;
                    Left = string.Empty;
                    }
                }
            catch (Exception e)
                {
                CLogger.Log.Error(e);
                }
            finally
                {
                parentMedDevice.SetSerial(Right, Left);
                }
            }


        /// <summary>
        /// Returns -1 for commands other than echo and version responses. A version response with
        /// an unknown sub-type is consumed and still returns 0.
        /// </summary>
        int IModVL4000.ProcessFrame()
            {
            CSyncStreamVL.eCommand eCmdCode = (CSyncStreamVL.eCommand)(byte)syncStream.frameCommand;

            switch (eCmdCode)
                {
                case CSyncStreamVL.eCommand.CmdEcho:
                    break;

                case CSyncStreamVL.eCommand.CmdVersionResp:
                    syncStream.ParseBegin();
                    switch (syncStream.ParseInt16())
                        {
                        case (int)CSyncStreamVL.eSubVersion.CmdVersion:
                            parentMedDevice.Version = syncStream.ParseString();
                            break;
                        case (int)CSyncStreamVL.eSubVersion.CmdSerial:
                            SerialFormat(syncStream.ParseString());
                            break;
                        case (int)CSyncStreamVL.eSubVersion.CmdPart:
                            parentMedDevice.Model = syncStream.ParseString();
                            if (parentMedDevice.Model.Contains("Rev D7"))
                                {
                                ((mdVL4000)parentMedDevice).ModelDevice = mdVL4000.eModelDevice.RevD7;
                                }
                            break;
                        }
                    break;

                default:
                    return -1;
                }
            return 0;
            }
        }
    }
