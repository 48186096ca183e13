/*
 * Feeds hand-built device frames into the scope code and checks the waves, values and replies that
 * come out. The frames are either written into an in-memory CDevFIFO or sent by a loopback TCP
 * peer. VL4000 tests build 64-byte frames with VLFrame, AdcPair and NoninFrame, then drive
 * CSyncStreamVL and its modules through Pump, which offers each frame to the modules until one
 * claims it. Other tests cover the LXTA thermometer stream, remote key events, inflator cuff and
 * port mapping, wave markers and device settings saved to disk. Peers owns every listener a test
 * opens.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using drabetia.share.devstream;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.scope;
using lorsadex.scope.devices.exergenLXTA;
using lorsadex.scope.devices.lorsadexRemote;
using lorsadex.scope.devices.lorsadexVL4000;
using Xunit;

namespace LORSADEX.Tests
{
    public class ScopeTests : IDisposable
    {
        /// <summary>
        /// One Peers per test instance, so the listeners a test opens are stopped when xUnit
        /// disposes the instance.
        /// </summary>
        readonly Peers peers = new Peers();

        public void Dispose() { peers.Dispose(); }

        /// <summary>
        /// One bound for every wait in these tests, taken from Peers so that both use the same
        /// limit.
        /// </summary>
        const int TimeoutMS = Peers.TimeoutMS;

        // One 64-byte VL4000 frame: length byte (63), command, payload, zero padding.
        static byte[] VLFrame(CSyncStreamVL.eCommand cmd, params byte[] payload)
        {
            // A payload longer than 62 bytes does not fit after the two header bytes, and CopyTo
            // throws; a shorter one leaves zero padding.
            var f = new byte[64];
            f[0] = 63;
            f[1] = (byte)cmd;
            payload.CopyTo(f, 2);
            return f;
        }

        // Two 24-bit ADC samples in the device's interleaved byte order.
        static byte[] AdcPair(int d0, int d1)
        {
            // Only the low 24 bits of each value survive the byte casts; negative values go out as
            // 24-bit two's complement. For d0 = 0x123456 the bytes start 0x34, 0x12, then d1's top
            // byte, then 0x56.
            return new byte[] { (byte)(d0 >> 8), (byte)(d0 >> 16), (byte)(d1 >> 16), (byte)d0, (byte)d1, (byte)(d1 >> 8) };
        }

        static byte[] NoninFrame(int sample)
        {
            // For sample 0x8190 (0x8000 + 400) the frame is 0x81, 0x81, 0x90, 0x00, then the
            // checksum 0x92, which is the low byte of their sum 0x192.
            var f = new byte[] { 0x81, (byte)(sample >> 8), (byte)sample, 0x00, 0 };
            f[4] = (byte)(f[0] + f[1] + f[2] + f[3]);
            return f;
        }

        // The per-packet loop of mdVL4000.ThreadDoIt: each synced frame is offered to the modules
        // until one claims it.
        static void Pump(CSyncStreamVL syncStream, params IModVL4000[] modules)
        {
            // The loop ends once Read returns nothing or a frame is not synced, so every frame
            // written before the call is drained and Pump then returns.
            while (syncStream.Read() > 0 && syncStream.IsFrameSynced())
            {
                foreach (var module in modules)
                {
                    // Called before each module, not once per frame, so each module parses the
                    // frame from its start.
                    syncStream.ParseBegin();
                    // A negative result means the module did not claim the frame, and the next
                    // module gets it; the first claim ends the offer.
                    if (module.ProcessFrame() >= 0) break;
                }
                // Cleared whether or not a module claimed the frame, so a frame nobody takes is
                // dropped and not offered again.
                syncStream.ClearFrameBuffer();
            }
        }

        static CDevFIFO Fifo()
        {
            // Whatever is written into the FIFO stays queued until a sync stream reads it, so the
            // tests write all frames first and pump afterwards.
            var fifo = new CDevFIFO();
            fifo.CreatePort("");
            fifo.OpenExistingPort();
            return fifo;
        }

        [Fact]
        public void VL4000_FramesFillPvrPpgAndInflatorWaves()
        {
            var fifo = Fifo();
            var syncStream = new CSyncStreamVL(fifo);
            var device = new mdVL4000();
            var pvr = new CModPVR(device, syncStream);
            var ppg = new CModPPG(device, syncStream);
            var inflator = new CModInflator(device, syncStream);
            var modules = new IModVL4000[] { pvr, ppg, inflator };

            // PVR: sequence, reserved, ten sample pairs (right positive, left negative).
            var pvrPayload = new List<byte> { 1, 0 };
            // Right 5000 and left -3000 in every pair give ten samples on each of the two PVR
            // waves.
            for (int i = 0; i < 10; i++) pvrPayload.AddRange(AdcPair(5000, -3000));
            fifo.Write(VLFrame(CSyncStreamVL.eCommand.CmdDataPvr, pvrPayload.ToArray()));

            // PPG: sequence, two channels, 30 reserved bytes, 10 bytes per channel, then the two
            // channels' Nonin frames interleaved byte by byte.
            var right = NoninFrame(0x8000 + 400).Concat(NoninFrame(0x8000 + 400)).ToArray();
            // Each channel holds two 5-byte Nonin frames, 10 bytes, so the count bytes below are
            // 10 and each PPG wave should get two samples. Right sits 400 above 0x8000 and left
            // 400 below.
            var left = NoninFrame(0x8000 - 400).Concat(NoninFrame(0x8000 - 400)).ToArray();
            var ppgPayload = new List<byte> { 1, 2 };
            ppgPayload.AddRange(new byte[30]);
            ppgPayload.AddRange(new byte[] { 10, 10 });
            for (int i = 0; i < 10; i++) { ppgPayload.Add(right[i]); ppgPayload.Add(left[i]); }
            fifo.Write(VLFrame(CSyncStreamVL.eCommand.CmdDataPpg, ppgPayload.ToArray()));

            // Inflator: 20 frames of two raw pressures in 1/100 mmHg (the running average keeps two
            // extra bits, then /400).
            for (int n = 1; n <= 20; n++)
            {
                // The sequence runs 1 to 20 without a gap, which keeps ErrorCountPacketSequence at
                // zero.
                var inf = new List<byte> { (byte)n, 2, 0, 0, 0, 0, 0, 0, 0, 0 };
                // BitConverter writes in machine byte order, little endian on common targets.
                // 10000 and 5000 hundredths should read back as 100 and 50 mmHg.
                inf.AddRange(BitConverter.GetBytes(10000));
                inf.AddRange(BitConverter.GetBytes(5000));
                fifo.Write(VLFrame(CSyncStreamVL.eCommand.CmdDataInf, inf.ToArray()));
            }

            // One Pump call drains all 22 frames, because they are already queued in the FIFO.
            Pump(syncStream, modules);

            Assert.Equal(10, pvr.GetWave(0).TotalSamples());
            Assert.All(pvr.GetWave(0), v => Assert.True(v > 0));
            Assert.All(pvr.GetWave(1), v => Assert.True(v < 0));
            Assert.Equal(2, ppg.GetWave(0).TotalSamples());
            Assert.All(ppg.GetWave(0), v => Assert.True(v > 0));
            Assert.All(ppg.GetWave(1), v => Assert.True(v < 0));
            Assert.Equal(20, inflator.GetWave(0).TotalSamples());
            Assert.Equal(100f, inflator.PressureRawRight, 1);
            Assert.Equal(50f, inflator.PressureRawLeft, 1);
            // The newest left-wave sample has to match the left raw pressure of 50 mmHg, to one
            // decimal place.
            Assert.Equal(50f, inflator.GetWave(1).Last(), 1);
            Assert.Equal(0, device.ErrorCountPacketSequence);
        }

        [Fact]
        public async Task VL4000_PpgFrameWithoutChannelsIsSkipped()
        {
            var fifo = Fifo();
            var syncStream = new CSyncStreamVL(fifo);
            var ppg = new CModPPG(new mdVL4000(), syncStream);
            // Sequence and zero channels; the reserved bytes and the padding follow.
            fifo.Write(VLFrame(CSyncStreamVL.eCommand.CmdDataPpg, 1, 0));

            // Pump runs on its own task, so a frame that stalls parsing shows up as a timeout
            // instead of a hung test run.
            var pump = Task.Run(() => Pump(syncStream, ppg));
            // WhenAny returns the pump task only if it finished before the delay did.
            Assert.Same(pump, await Task.WhenAny(pump, Task.Delay(TimeoutMS)));
        }

        [Fact]
        public void VL4000_PpgZeroBytesBeforeNoninFrameGiveNoSample()
        {
            var fifo = Fifo();
            var syncStream = new CSyncStreamVL(fifo);
            var ppg = new CModPPG(new mdVL4000(), syncStream);
            // Two channels carrying the same bytes.
            byte[] Ppg(byte seq, byte[] data)
            {
                var p = new List<byte> { seq, 2 };
                p.AddRange(new byte[30]);
                p.AddRange(new byte[] { (byte)data.Length, (byte)data.Length });
                // Each data byte is added twice in a row, once per channel, in the same
                // interleaving as the first VL4000 test.
                foreach (var b in data) { p.Add(b); p.Add(b); }
                return VLFrame(CSyncStreamVL.eCommand.CmdDataPpg, p.ToArray());
            }
            // Five zero bytes hold no sync byte; the Nonin frames after them are the only samples.
            fifo.Write(Ppg(1, new byte[5].Concat(NoninFrame(0x8000 + 400)).ToArray()));
            fifo.Write(Ppg(2, NoninFrame(0x8000 + 400)));

            Pump(syncStream, ppg);

            // Two samples in total means the five leading zeros produced none and each Nonin frame
            // produced one.
            Assert.Equal(2, ppg.GetWave(0).TotalSamples());
            Assert.All(ppg.GetWave(0), v => Assert.True(v > 0));
        }

        [Fact]
        public void VL4000_DopplerFramesOverTcpGiveSpectrumEnvelope()
        {
            var listener = peers.Listen();
            // A null err means the TcpConfig settings opened a TCP device stream. That stream
            // connects to the listener, and Accept then takes the connection.
            var devStream = CDevStream.OpenDevStream(Peers.TcpConfig(listener), out string err);
            Assert.Null(err);
            using var peer = Peers.Accept(listener);
            var syncStream = new CSyncStreamVL(devStream);
            var doppler = new CModDoppler(new mdVL4000(), syncStream, false);

            // A tone on I and Q; frames carry a sequence byte, a size byte and ten pairs.
            int k = 0;
            for (byte seq = 1; seq <= 200; seq++)
            {
                // Two header bytes plus ten 6-byte pairs make 62 bytes, the most a 64-byte frame
                // holds after its length and command bytes.
                var payload = new List<byte> { seq, 30 };
                for (int i = 0; i < 10; i++, k++)
                    payload.AddRange(AdcPair((int)(100000 * Math.Cos(k * 0.5)), (int)(100000 * Math.Sin(k * 0.5))));
                peer.GetStream().Write(VLFrame(CSyncStreamVL.eCommand.CmdDataDop, payload.ToArray()));
            }
            // The status reply goes out after all the Doppler frames; TCP keeps the order, so once
            // DopRomHi is set every Doppler frame before it has been read.
            peer.GetStream().Write(VLFrame(CSyncStreamVL.eCommand.CmdStatusResp, 1, 0, (byte)'H', (byte)'1', 0));

            // Data arrives over time, and Pump returns whenever a Read yields nothing. Pumping is
            // therefore repeated until the reply is parsed or the timeout passes.
            var until = DateTime.Now.AddMilliseconds(TimeoutMS);
            while (doppler.DopRomHi == null && DateTime.Now < until) Pump(syncStream, doppler);

            Assert.Equal("H1", doppler.DopRomHi);
            Assert.True(doppler.GetWave(0).TotalSamples() > 0);
            devStream.Close();
        }

        [Fact]
        public void FirmwareCrc_DeviceReplyDecidesRunOrErase()
        {
            var listener = peers.Listen();
            var devStream = CDevStream.OpenDevStream(Peers.TcpConfig(listener), out string err);
            using var peer = Peers.Accept(listener);
            var syncStream = new CSyncStreamVL(devStream);
            var dfu = syncStream.CmdDfu;
            // CRC-32 check value of "123456789" is 0xCBF43926.
            dfu.SetFirmware(Encoding.ASCII.GetBytes("123456789"), 0x3400);

            byte[] Received()
            {
                var f = new byte[64];
                peer.GetStream().ReadExactly(f);
                // Drops the length byte and keeps the command byte and ten payload bytes, which is
                // what the expected arrays spell out.
                return f.Skip(1).Take(11).ToArray();
            }
            CSyncStreamVL.tCmdDfu.EStateDFU Answer(uint crc)
            {
                // The reply repeats the request fields and appends the device's CRC as four
                // little-endian bytes from BitConverter.
                peer.GetStream().Write(VLFrame(CSyncStreamVL.eCommand.CmdDfuResp,
                    new byte[] { 1, 0, 0, 0x34, 0, 0, 9, 0, 0, 0 }.Concat(BitConverter.GetBytes(crc)).ToArray()));
                // The current state is saved first; dfuStartupAsync is then called repeatedly
                // until the reply has moved the state on or the timeout passes.
                var state = dfu.StateDFU;
                var until = DateTime.Now.AddMilliseconds(TimeoutMS);
                while (dfu.StateDFU == state && DateTime.Now < until) dfu.dfuStartupAsync(syncStream);
                return dfu.StateDFU;
            }
            // CmdDfu, CRC request, 0, address 0x3400, count 9.
            var crcRequest = new byte[] { 0x06, 1, 0, 0, 0x34, 0, 0, 9, 0, 0, 0 };

            // With the state set to RequestDFU, the next dfuStartupAsync call sends the CRC
            // request that Received then checks.
            dfu.StateDFU = CSyncStreamVL.tCmdDfu.EStateDFU.RequestDFU;
            dfu.dfuStartupAsync(syncStream);
            Assert.Equal(crcRequest, Received());
            // 0x12345678 differs from the loaded firmware's CRC, so the device image is treated as
            // not matching and erasing starts.
            Assert.Equal(CSyncStreamVL.tCmdDfu.EStateDFU.EraseStart, Answer(0x12345678));

            dfu.StateDFU = CSyncStreamVL.tCmdDfu.EStateDFU.RequestDFU;
            dfu.dfuStartupAsync(syncStream);
            Assert.Equal(crcRequest, Received());
            // The matching check value, 0xCBF43926, moves the state to CompleteVerified instead of
            // erasing.
            Assert.Equal(CSyncStreamVL.tCmdDfu.EStateDFU.CompleteVerified, Answer(0xCBF43926));
            // The device is told to run the code at the firmware address.
            Assert.Equal(new byte[] { 0x06, 2, 0, 0, 0x34, 0, 0, 0, 0, 0, 0 }, Received());
            devStream.Close();
        }

        [Fact]
        public void FirmwareResource_FoundUnderCultureWithoutItsOwnSet()
        {
            // The culture is changed for the whole thread, so finally restores it even when the
            // lookup fails, and later tests keep the original culture.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.NotNull(CMedDevices.GetResource("VL4000_3400_2019_04_03")); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void LXTA_StreamResyncsAndModuleConvertsToCelsius()
        {
            var fifo = Fifo();
            var syncStream = new CSyncStreamLXTA(fifo);
            var module = new CModTemperature(new mdLXTA(), lorsadex.data.scope.wave.eModality.Celsius);
            // Unit flag clear: the thermometer sends 98.6 F ("0986", one decimal).
            var frame = new byte[] { 1, 0, 0, 0, (byte)'0', (byte)'9', (byte)'8', (byte)'6', (byte)'1', 0, 13, 10 };
            // The two leading bytes are not part of a frame, so the stream has to skip them before
            // the 12-byte frame that ends in CR LF.
            fifo.Write(new byte[] { 0x33, 0x44 }.Concat(frame).ToArray());

            // The first read yields no synced frame because of those two bytes; the second read
            // finds the frame.
            Assert.False(syncStream.Read() > 0 && syncStream.IsFrameSynced());
            Assert.True(syncStream.Read() > 0 && syncStream.IsFrameSynced());
            module.ProcessFrame(syncStream.frameBuffer);
            // 98.6 F converts as (98.6 − 32) × 5 / 9 = 37.0 C, checked to two decimals; the same
            // value becomes the wave's only sample.
            Assert.Equal(37f, module.Temperature, 2);
            Assert.Equal(37f, module.GetWave(0).Single(), 2);
        }

        [Fact]
        public void LXTA_ReadingWithPointParsesUnderCommaLocale()
        {
            var module = new CModTemperature(new mdLXTA(), lorsadex.data.scope.wave.eModality.Celsius);
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so the digits "98.60" must not be
            // parsed with the current culture to come out as 98.6.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // 98.6 F sent with its decimal point and no further decimals.
                module.ProcessFrame(new byte[] { 1, 0, 0, 0, (byte)'9', (byte)'8', (byte)'.', (byte)'6', (byte)'0', 0, 13, 10 });
            }
            finally { CultureInfo.CurrentCulture = culture; }

            Assert.Equal(37f, module.Temperature, 2);
        }

        [Fact]
        public void Remote_KeysOverTcpReachCRemoteEventAndCapture()
        {
            var events = new BlockingCollection<CRemoteEventArgs>();
            // Registered on the shared static CMedDevices.Remote, so finally removes it again and
            // later tests receive none of these events.
            CRemote.RemoteEventHandler handler = (s, a) => events.Add(a);
            CMedDevices.Remote.EventAddDataEnqueued(handler);
            var remote = new mdRemote();
            var listener = peers.Listen();
            try
            {
                // Open connects to the listener as a TCP device; Accept below takes that
                // connection as the peer.
                remote.Open(Peers.TcpConfig(listener));
                using var peer = Peers.Accept(listener);

                // NEC frame from the UIR2 remote (address 0x6E), key 0.
                peer.GetStream().Write(Encoding.ASCII.GetBytes("N6E0000\r\n"));
                // TryTake waits up to the timeout, because the key event arrives asynchronously
                // after the write.
                Assert.True(events.TryTake(out var key, TimeoutMS));
                Assert.Equal(eRemoteCommand.Inflate, key.RemoteCommand);
                Assert.Equal(eRemoteProtocol.Nec, key.Protocol);
                Assert.Equal(0x6Eu, key.Address);

                // While the settings capture keys, a Sony key goes to the capture only.
                var captured = new BlockingCollection<eRemoteCommand>();
                remote.CaptureKeysStart(k => captured.Add(k));
                peer.GetStream().Write(Encoding.ASCII.GetBytes("S0004\r\n"));
                Assert.True(captured.TryTake(out var capturedKey, TimeoutMS));
                Assert.Equal(eRemoteCommand.Save, capturedKey);
                remote.CaptureKeysStop();
                // An empty event queue shows that the captured Sony key did not also raise the
                // normal event.
                Assert.Empty(events);

                // The thermometer's Save key goes through the same event.
                CMedDevices.Remote.SendRemoteCommand(eRemoteCommand.Save, false);
                // A zero timeout is enough here, because SendRemoteCommand raises the event before
                // it returns.
                Assert.True(events.TryTake(out var save, 0));
                Assert.Equal(eRemoteCommand.Save, save.RemoteCommand);
            }
            finally { remote.Close(); listener.Stop(); CMedDevices.Remote.EventDelDataEnqueued(handler); }
        }

        [Fact]
        public void Inflator_RegionsMapToCuffsAndPorts()
        {
            var right = new CRegion(eRegionLocation.Thigh, 0);
            var left = new CRegion(eRegionLocation.TMC, eRegionAttribute.Second);

            // With 0x40000 set, a right thigh maps to both thigh ports, and a left TMC with
            // attribute Second maps to the digit port and the TMC cuff.
            CModuleInflator.MapRegionToPortMask(0x40000, right, left, out var portRight, out var portLeft);
            CModuleInflator.MapRegionToCuffMask(right, left, out var cuffRight, out var cuffLeft);

            Assert.Equal(CModuleInflator.ePortMask.LowThigh | CModuleInflator.ePortMask.HighThigh, portRight);
            Assert.Equal(CModuleInflator.ePortMask.Digit, portLeft);
            Assert.Equal(CModuleInflator.eCuffMask.Thigh, cuffRight);
            Assert.Equal(CModuleInflator.eCuffMask.TMC, cuffLeft);

            // Without the high-thigh flag a thigh uses only the low thigh port.
            CModuleInflator.MapRegionToPortMask(0, right, null, out portRight, out portLeft);
            Assert.Equal(CModuleInflator.ePortMask.LowThigh, portRight);
            // A null left region maps the left port to Off.
            Assert.Equal(CModuleInflator.ePortMask.Off, portLeft);

            // Every default site of the cuff tests reaches a cuff and a port.
            foreach (var type in new[] { eTestType.lABI, eTestType.uWBI, eTestType.lPVR, eTestType.uPVR })
                foreach (var site in CTest.CreateDefaultTest(type).Sites)
                {
                    // Each site's region is passed as the right region with no left region, and
                    // the assertion below accepts a cuff and port on either side.
                    CModuleInflator.MapRegionToPortMask(0, site.Region, null, out portRight, out portLeft);
                    CModuleInflator.MapRegionToCuffMask(site.Region, null, out cuffRight, out cuffLeft);
                    // A left site drives the left port and cuff.
                    Assert.True((portRight | portLeft) != CModuleInflator.ePortMask.Off && (cuffRight | cuffLeft) != CModuleInflator.eCuffMask.Off, type + " " + site.Name);
                }
        }

        [Fact]
        public void Waves_DefaultPressureMarkerReadsBackFromNewestSample()
        {
            var wave = new CWave(100, 0, 1000, eModality.Pressure_mmHg);
            // Each sample equals its index, so a value gives its position: 0 is the oldest sample
            // and 299 the newest.
            for (int i = 0; i < 300; i++) wave.Enqueue(i);
            var waves = new CWaves(wave);
            // VerifyDefaultMarkers places the default pressure marker; GetPressure then reads the
            // sample under it, whose value is its index.
            waves.VerifyDefaultMarkers();

            // The marker sits 0.2 s, 20 samples, before the newest sample (299).
            Assert.Equal(279, waves.GetPressure());
        }

        [Fact]
        public void Test_TemperatureCellUsesTemperatureModule()
        {
            CTest test = CTest.CreateDefaultTest(eTestType.lRaynauds);
            // The first default site of the lRaynauds test, in temperature acquire mode, has to be
            // served by the Temperature module.
            Assert.Equal(eModule.Temperature, test.GetModality(eAcquireMode.Temperature, test.Sites[0]));
            // The inflation waves belong to the inflator, not to the thermometer.
            Assert.True(CModule.IsModuleMatch(eModule.Inflator, eModality.Deflate));
            Assert.False(CModule.IsModuleMatch(eModule.Temperature, eModality.Deflate));
        }

        [Fact]
        public void MedDevices_ConfigSavedOnFreshInstallIsReadBack()
        {
            // A new folder named with a fresh GUID gives a config location that holds no earlier
            // file, as on a fresh install.
            string dir = Path.Combine(Path.GetTempPath(), "lorsadex-devices-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Single fails unless the static device list holds exactly one mdRemote, the same
            // object whose config CMedDevices saves.
            var remote = CMedDevices.MedDevices.OfType<mdRemote>().Single();
            try
            {
                // Init points the device settings at the new folder, so ConfigSave writes there
                // and ConfigPathFileName(dir) finds the file.
                CMedDevices.Init(dir);
                // Opening gives the remote a TCP config to save. Nothing accepts the connection,
                // and the save needs only the remote's config.
                remote.Open(Peers.TcpConfig(peers.Listen()));
                CMedDevices.ConfigSave();

                var stored = CMedDevices_Serializable.Load(CMedDevices.ConfigPathFileName(dir), null).medDevicesConfig;
                // The stored entry is keyed by deviceNameUnique and must equal the live config
                // exactly.
                Assert.Equal(remote.config, stored[remote.deviceNameUnique]);
            }
            finally { remote.Close(); Directory.Delete(dir, true); }
        }
    }
}
