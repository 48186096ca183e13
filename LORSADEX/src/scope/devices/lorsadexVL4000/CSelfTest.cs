/*
 * Runs a valve and pressure self-test of the device on a background thread and reports each step
 * as a coded event through the parent device. RequestSelfTest starts or stops the worker.
 * ThreadFunc reports app and device details, fetches the inflator, Doppler, PPG, PVR and raw
 * modules, runs TestManifoldPump and then TestManifoldMpi, and finally powers the modules down.
 * The tests drive three DAC channels (right, left, pump) and port-expander bits through CModRaw,
 * read raw pressures from the inflator module, and wait for most writes to settle.
 * TestManifoldPump fills pumpTable, which later pump settings read through GetBestPumpDac, and a
 * stop clears _threadRunning, which the tests check through KeepTesting between stages.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;

using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.lorsadexVL4000 {
    internal class CSelfTest {

        /*===== members ================================================================*/

        private const int rawDelayMin = 200;
        private const int rawDelayVariableValve = 500;  // increase this if valves are not 100% crispy open
        /// <summary>
        /// DAC channel numbers of the right, left and pump valves. ThreadFunc sets them to 0, 1 and
        /// 2 before any test, and GetPressure maps them back to the matching pressure reading.
        /// </summary>
        private int dacRight;
        private int dacLeft;
        private int dacPump;
        /// <summary>
        /// Name of the current test stage, set by SetTestMajor and put in front of every pass/fail
        /// message.
        /// </summary>
        private string TestMajor;
        /// <summary>
        /// Holds the last pumpTable index written by the flow sweep in TestManifoldPump.
        /// </summary>
        private int pumpTableIdxMax;
        public float BleedPressure { get; private set; }
        /// <summary>
        /// A crack value of 0 means not found. The crack sweep resets them before it starts.
        /// </summary>
        public short dacCrackRt { get; private set; }
        public short dacCrackLt { get; private set; }
        public short dacCrackPp { get; private set; }

        /// <summary>
        /// May be null, in which case events are dropped and KeepTesting returns false.
        /// </summary>
        private CMedDevice parentMedDevice;
        /// <summary>
        /// Fetched by ThreadFunc at the start of a run. They stay null when the device was not
        /// active then, and the finally block skips null ones.
        /// </summary>
        private IModInflator modINF;
        private CModDoppler modDOP;
        private CModPPG modPPG;
        private CModPVR modPVR;
        private CModRaw modRaw;

        /// <summary>
        /// Worker thread. It stays set after a stop whose join timed out, which keeps
        /// RequestSelfTest from starting a second one.
        /// </summary>
        private Thread _thread;
        /// <summary>
        /// Set true by CreateThread before the thread starts and cleared by KillThread. Tests read
        /// it through KeepTesting and ThreadSleep.
        /// </summary>
        private bool _threadRunning;

        /// <summary>
        /// Pump pressure by pump DAC step, truncated to int: index i holds the reading with the
        /// pump DAC at i tenths of MaxDAC, and index 10 the reading at MaxDAC. Entries below the
        /// step where the sweep stopped keep their earlier values, since the field outlives a run.
        /// </summary>
        private int[] pumpTable = new int[11];

        /*==============================================================================*/

        internal CSelfTest(CMedDevice parentMedDevice) {
            this.parentMedDevice = parentMedDevice;

            _thread = null;
        }

        /*==============================================================================*/

        internal void RequestSelfTest(int request) {
            // A request of 1 starts a run only when no test thread is still running, and every
            // other value stops it.
            switch (request) {
                case 1:
                    // isActive is not available here due to pre-initialization
                    // is there a real device?

                    if (_thread == null || !_thread.IsAlive) {
                        CreateThread();
                    }
                    break;

                case 0:
                case 2:
                default:
                    KillThread();
                    break;
            }
        }

        /*==============================================================================*/

        // 0x3x (pass) 0x4x (fail) 0x2x (log) 0x5x cancel/abort 0x6x info
        private void EventRaiseSelfTest(int code, string msg) {
            // Events are forwarded only when a parent device exists.
            if (parentMedDevice != null) {
                parentMedDevice.EventRaiseSelfTest(code, msg);
            }
        }
        private void EventRaiseSelfTest(bool resultPassFail, string testMinor, object resultTest) {
            // Builds "stage: check (value)", so resultTest must not be null because ToString is
            // called on it. Example: stage "test zero pressure", check "pump < 5" and value 1.2
            // give "test zero pressure: pump < 5 (1.2)".
            string msg = string.Format("{0}: {1} ({2})", TestMajor, testMinor, resultTest.ToString());
            EventRaiseSelfTest(PassFail(resultPassFail), msg);
        }
        private int PassFail(bool result) {
            // 0x2 LOG
            // 0x3 PASS
            // 0x4 FAIL
            return (result == false) ? 0x4 : 0x3;
        }
        private void SetTestMajor(string TestMajor) {
            this.TestMajor = TestMajor;
            // Code 5 with an empty message is raised each time a stage begins; ThreadFunc raises
            // the same code at the start and end of a run.
            EventRaiseSelfTest(5, string.Empty);
        }

        /*==============================================================================*/

        private void SwapValves(ref int valveA, ref int valveB) {
            int temp = valveA;
            valveA = valveB;
            valveB = temp;
        }

        /*==============================================================================*/

        private void WriteDac(int dac, short bits, int millisecondsTimeout = rawDelayMin) {
            // A timeout of 0 lets several writes go out back to back, so that only the last write
            // of a group waits.
            modRaw.DacExtSet(dac, bits);
            ThreadSleep(millisecondsTimeout);
        }

        private void OpenAllPumpChamberValves(int millisecondsTimeout = rawDelayMin) {
            // Right and left are written with no delay, so the pump write's delay is the one wait
            // for all three valves.
            WriteDac(dacRight, modRaw.MaxDAC, 0);
            WriteDac(dacLeft, modRaw.MaxDAC, 0);
            WriteDac(dacPump, modRaw.MaxDAC, millisecondsTimeout);
        }

        private void CloseAllPumpChamberValves(int millisecondsTimeout = rawDelayMin) {
            WriteDac(dacRight, 0, 0);
            WriteDac(dacLeft, 0, 0);
            WriteDac(dacPump, 0, millisecondsTimeout);
        }

        private void PortExpanderOr(CModRaw.eIdxBits IdxBits) {
            modRaw.PortOrBits((int)IdxBits);
            ThreadSleep(rawDelayMin);
        }

        private void PortExpanderAnd(CModRaw.eIdxBits IdxBits) {
            modRaw.PortAndBits((int)IdxBits);
            ThreadSleep(rawDelayMin);
        }

        /// <summary>
        /// Polls the inflator state once a second, up to ten times. It returns on the first
        /// CmdIdle, and after about 10 s it returns without reporting anything.
        /// </summary>
        private void WaitForInflatorToIdle() {
            int i = 10;
            while (i-- > 0) {
                ThreadSleep(1000);
                if (modINF.DeviceState == eCommandInf.CmdIdle) {
                    return;
                }
            }
        }

        /*==============================================================================*/

        private void TestDummy() {

            if (!ThreadSleep(1000)) {
                return;
            }

            EventRaiseSelfTest(0x3, "sample test1");
            EventRaiseSelfTest(0x4, "sample test2");
        }

        /*==============================================================================*/

        // throttle the pump back on pressurize, so that spikes and gargles get missed
        //   slow (usb), fast (wlan)
        private void RaisePumpPressure(int targetPressure) {
            // The local dacPump is a DAC value, while this.dacPump is the channel it is written
            // to; the other tests use the same split.
            short dacPump = GetBestPumpDac(targetPressure);

            WriteDac(this.dacPump, dacPump, 200);

            ThreadSleep(2000);

            // Starts from the table value for the target, then lowers the pump DAC by a hundredth
            // of dacCrackPp every 300 ms until the pump reading reaches the target or the value
            // would drop below zero.
            while (modINF.PressureRawPump < targetPressure) {
                dacPump -= (short)(this.dacCrackPp / 100);
                if (dacPump < 0) {
                    break;
                }
                WriteDac(this.dacPump, dacPump, 200);
                ThreadSleep(100);
            }
        }

        /// <summary>
        /// Scans pumpTable from index 9 down to 0 for the first entry above the target and returns
        /// the DAC of the next step up, (i+1) tenths of MaxDAC. Example: if pumpTable[9..5] are all
        /// at most 300 and pumpTable[4] is 320, GetBestPumpDac(300) returns MaxDAC * 5 / 10. Index
        /// 10 is never compared. When no entry exceeds the target, the loop leaves i at -1, which
        /// is clamped to step 0 and gives DAC 0.
        /// </summary>
        private short GetBestPumpDac(int targetPressure) {
            int i = pumpTable.Length - 1;
            while (i-- > 0) {
                if (pumpTable[i] > targetPressure) {
                    i++;
                    break;
                }
            }

            if (i < 0) {
                i = 0;
            }

            return (short)(modRaw.MaxDAC * i / 10);
        }

        private void TestZeroPressure() {
            // The pump bit is cleared first, even when the stage is skipped, so the readings are
            // taken with it cleared.
            PortExpanderAnd(CModRaw.eIdxBits.pump);

            if (KeepTesting()) {
                SetTestMajor("test zero pressure");

                // engage all valves

                OpenAllPumpChamberValves(4000);

                float i;
                // All three valves are held open for 4 s before reading, and each sensor must then
                // read below 5 mmHg.
                i = modINF.PressureRawPump;
                EventRaiseSelfTest((i < 5.0f), "pump < 5", i);
                i = modINF.PressureRawRight;
                EventRaiseSelfTest((i < 5.0f), "right < 5", i);
                i = modINF.PressureRawLeft;
                EventRaiseSelfTest((i < 5.0f), "left < 5", i);

                CloseAllPumpChamberValves();
            }
        }

        private void TestManifoldPump() {
            modPVR.Power(ePower.PowerUp);
            modPVR.SetSides(1, 1);
            modINF.PortSet(
                CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off,
                CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off);
            WaitForInflatorToIdle();
            System.Threading.Thread.Sleep(1000);

            // hack
            // equalize the devices for calibration
            modRaw.SetEqualToDevice();

            // Each stage is preceded by a zero-pressure check, which also vents and then closes
            // all valves between stages.
            TestZeroPressure();

            if (KeepTesting()) {
                SetTestMajor("test pump valve");

                // engage all valves

                CloseAllPumpChamberValves(0);

                // find full pump flow rate

                short dacPump;
                // Full pump drive with the chamber valves closed gives the reference reading
                // stored in pumpTable[10]. It must stay below 350.
                dacPump = modRaw.MaxDAC;
                WriteDac(this.dacPump, dacPump, rawDelayMin);

                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(1000);

                float m;
                m = modINF.PressureRawPump;
                pumpTable[10] = (int)m;
                EventRaiseSelfTest((m < 350.0f), "full flow mmHg < 350", m);

                // Sweeps the pump DAC down from 9 tenths to 0 tenths of MaxDAC, 1 s per step, and
                // stores each reading. A step passes when its reading is at least the next-higher
                // step's reading minus 1: 118 after 119 passes, while 117 after 120 fails. The
                // sweep stops once a reading exceeds 300 and leaves the lower entries unchanged.
                int i = 11 - 1;
                while (i-- > 0) {
                    pumpTableIdxMax = i;
                    dacPump = (short)(modRaw.MaxDAC * i / 10);
                    WriteDac(this.dacPump, dacPump, 1000);
                    m = modINF.PressureRawPump;
                    pumpTable[i] = (int)m;
                    EventRaiseSelfTest((pumpTable[i] + 2 > pumpTable[i + 1]), string.Format("{0:f1} x full flow mmHg", i / 10.0f), m);
                    if (m > 300.0f) {
                        dacPump = (short)((modRaw.MaxDAC * i + 1) / 10);
                        WriteDac(this.dacPump, dacPump, rawDelayMin);
                        break;
                    }
                }
            }

            TestZeroPressure();

            if (KeepTesting()) {
                SetTestMajor("test safety valve, rt/lt mapping");

                // Only the right valve is driven open with the pump bit set. The pump must exceed
                // 300, right must reach 250–325 and left must stay below 250, which ties dacRight
                // to the right sensor.
                WriteDac(dacRight, modRaw.MaxDAC, rawDelayMin);

                ThreadSleep(1000);

                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(3000);

                float m;

                m = modINF.PressureRawPump;
                EventRaiseSelfTest((m > 300.0f), "pump > 300", m);

                m = modINF.PressureRawRight;
                EventRaiseSelfTest((m > 250.0f) && (m < 325.0f), "rt > 250 && < 325 mmHg (target 295 mmHg)", m);

                m = modINF.PressureRawLeft;
                EventRaiseSelfTest((m < 250.0f), "lt < 250 mmHg", m);

                // The roles are then swapped: pump and left valves open for 3 s, right and pump
                // close, and the same limits are checked with left high and right low.
                PortExpanderAnd(CModRaw.eIdxBits.pump);

                WriteDac(this.dacPump, modRaw.MaxDAC, rawDelayMin);
                WriteDac(this.dacLeft, modRaw.MaxDAC, rawDelayMin);

                ThreadSleep(3000);

                WriteDac(this.dacRight, 0, rawDelayMin);
                WriteDac(this.dacPump, 0, rawDelayMin);

                ThreadSleep(1000);

                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(3000);

                m = modINF.PressureRawLeft;
                EventRaiseSelfTest((m > 250.0f) && (m < 325.0f), "lt > 250 && < 325 mmHg (target 295 mmHg)", m);

                m = modINF.PressureRawRight;
                EventRaiseSelfTest((m < 250.0f), "rt < 250 mmHg", m);
            }

            TestZeroPressure();

            if (KeepTesting()) {
                SetTestMajor("test valve crack");

                // Pump drive comes from pumpTable for a 300 mmHg target, and the chamber baselines
                // are read right after the pump bit is set.
                short dacPump = GetBestPumpDac(300);
                WriteDac(this.dacPump, dacPump, rawDelayMin);

                PortExpanderOr(CModRaw.eIdxBits.pump);

                float priorRight = modINF.PressureRawRight;
                float priorLeft = modINF.PressureRawLeft;
                float pump = modINF.PressureRawPump;

                dacCrackRt = 0;
                dacCrackLt = 0;
                // Raises each chamber valve's DAC from 800 in steps of 16 (800, 816, 832, ...),
                // 200 ms per write, until that chamber rises more than 2 mmHg over its baseline.
                // That DAC is then stored as the crack value and the valve is closed. The sweep
                // ends when both values are found or the DAC reaches half of MaxDAC; an unfound
                // value stays 0 and fails its check.
                for (short i = 800, delta = 16; i < (short)(modRaw.MaxDAC / 2) && (dacCrackRt == 0 || dacCrackLt == 0); i += delta) {

                    // right, left
                    if (dacCrackRt == 0) WriteDac(dacRight, i);
                    if (dacCrackLt == 0) WriteDac(dacLeft, i);

                    if (
                        (dacCrackRt == 0 && modINF.PressureRawRight - priorRight > 2.0f)
                    ) {
                        dacCrackRt = i;
                        WriteDac(dacRight, 0);
                    }
                    if (
                        (dacCrackLt == 0 && modINF.PressureRawLeft - priorLeft > 2.0f)
                    ) {
                        dacCrackLt = i;
                        WriteDac(dacLeft, 0);
                    }
                }

                // Crack values are reported as four-digit hex.
                EventRaiseSelfTest((dacCrackRt > 0), "dacCrackRt found", dacCrackRt.ToString("x4"));
                EventRaiseSelfTest((dacCrackLt > 0), "dacCrackLt found", dacCrackLt.ToString("x4"));

                pump = modINF.PressureRawPump;
                EventRaiseSelfTest((pump > 20.0f), "pump", pump);

            }

            // Runs whether or not the stages ran: it clears the pump bit, vents all chambers for
            // about 2.2 s and then closes the valves.
            PortExpanderAnd(CModRaw.eIdxBits.pump);
            OpenAllPumpChamberValves(rawDelayMin);
            ThreadSleep(2000);
            CloseAllPumpChamberValves(rawDelayMin);
        }

        /*==============================================================================*/

        private string formatMpiGT(int port) {
            return string.Format("MP {0} pressure > 40 mmHg", port);
        }

        private string formatMpiLT(int port, int mmHg) {
            return string.Format("MP {0} pressure < {1} mmHg", port, mmHg);
        }

        /// <summary>
        /// Maps a DAC channel number to the pressure sensor on the same side; an unknown channel
        /// reads 0.
        /// </summary>
        private float GetPressure(int dacSide) {
            if (dacSide == dacRight) { return modINF.PressureRawRight; }
            if (dacSide == dacLeft) { return modINF.PressureRawLeft; }
            if (dacSide == dacPump) { return modINF.PressureRawPump; }
            return 0.0f;
        }

        private void TestMP(int dacSide, int port) {
            if (!KeepTesting()) {
                return;
            }

            CModRaw.eIdxBits portBit;
            // The model text selects the port-to-bit mapping. "VL4062, Rev D9" drives ports 1–6
            // with mp1 and ports 7–12 with mp7, "VL4060, Rev D9" maps port n to mpn, and any other
            // model swaps ports 4–6 with 7–9. A port outside 1–12 returns without raising an
            // event.
            bool is4060 = string.Compare("VL4060, Rev D9", parentMedDevice.Model) == 0;
            bool is4062 = string.Compare("VL4062, Rev D9", parentMedDevice.Model) == 0;
            if (is4062) {
                switch (port) {
                    case  1: case  2: case  3:
                    case  4: case  5: case  6:
                        portBit = CModRaw.eIdxBits.mp1;
                        break;

                    case 7: case 8: case 9:
                    case 10: case 11: case 12:
                        portBit = CModRaw.eIdxBits.mp7;
                        break;

                    default:
                        return;
                }
            } else if (is4060) {
                switch (port) {
                    case  1: portBit = CModRaw.eIdxBits.mp1; break;
                    case  2: portBit = CModRaw.eIdxBits.mp2; break;
                    case  3: portBit = CModRaw.eIdxBits.mp3; break;
                    case  4: portBit = CModRaw.eIdxBits.mp4; break;
                    case  5: portBit = CModRaw.eIdxBits.mp5; break;
                    case  6: portBit = CModRaw.eIdxBits.mp6; break;
                    case  7: portBit = CModRaw.eIdxBits.mp7; break;
                    case  8: portBit = CModRaw.eIdxBits.mp8; break;
                    case  9: portBit = CModRaw.eIdxBits.mp9; break;
                    case 10: portBit = CModRaw.eIdxBits.mp10; break;
                    case 11: portBit = CModRaw.eIdxBits.mp11; break;
                    case 12: portBit = CModRaw.eIdxBits.mp12; break;
                    default:
                        return;
                }
            } else {
                switch (port) {
                    case  1: portBit = CModRaw.eIdxBits.mp1; break;
                    case  2: portBit = CModRaw.eIdxBits.mp2; break;
                    case  3: portBit = CModRaw.eIdxBits.mp3; break;
                    case  4: portBit = CModRaw.eIdxBits.mp7; break;
                    case  5: portBit = CModRaw.eIdxBits.mp8; break;
                    case  6: portBit = CModRaw.eIdxBits.mp9; break;
                    case  7: portBit = CModRaw.eIdxBits.mp4; break;
                    case  8: portBit = CModRaw.eIdxBits.mp5; break;
                    case  9: portBit = CModRaw.eIdxBits.mp6; break;
                    case 10: portBit = CModRaw.eIdxBits.mp10; break;
                    case 11: portBit = CModRaw.eIdxBits.mp11; break;
                    case 12: portBit = CModRaw.eIdxBits.mp12; break;
                    default:
                        return;
                }
            }

            // The chamber must hold more than 40 mmHg before the port bit is set. About 1.2 s
            // later it must be below half of that value, truncated: 61.8 before gives a limit of
            // 30, so 29.9 passes and 30.0 fails. The bit is then cleared, with 1.2 s allowed
            // before the next port.
            float beforeMPI = GetPressure(dacSide);
            EventRaiseSelfTest((beforeMPI > 40.0f), formatMpiGT(port), beforeMPI);

            PortExpanderOr(portBit);
            ThreadSleep(1000);

            float afterMPI = GetPressure(dacSide);
            int mmHg = (int)(beforeMPI / 2);
            EventRaiseSelfTest((afterMPI < mmHg), formatMpiLT(port, mmHg), afterMPI);

            PortExpanderAnd(portBit);
            ThreadSleep(1000);
        }

        private void TestManifoldMpi() {

            modPVR.Power(ePower.PowerUp);
            modPVR.SetSides(1, 1);
            modINF.PortSet(CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off, CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off);
            WaitForInflatorToIdle();

            // fill with the debleed value
            OpenAllPumpChamberValves(rawDelayMin);

            // This reads pumpTable as last filled by TestManifoldPump. While the table is still
            // all zero, it gives DAC 0.
            short dacPump = GetBestPumpDac(300);
            WriteDac(this.dacPump, dacPump, rawDelayMin);

            if (KeepTesting()) {
                SetTestMajor("test mpi");

                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(2000);

                EventRaiseSelfTest((modINF.PressureRawPump > 30.0f), "bleed w/pump > 30 mmHg", modINF.PressureRawPump);
            }

            if (KeepTesting()) {
                SetTestMajor("test mpi right");
                // Only the side under test stays open. Left is closed for 2 s while ports 1–6 are
                // checked against the right pressure, then reopened; the left stage mirrors this
                // with ports 7–12.
                WriteDac(this.dacLeft, 0, 2000);
                TestMP(dacRight, 1);
                TestMP(dacRight, 2);
                TestMP(dacRight, 3);
                TestMP(dacRight, 4);
                TestMP(dacRight, 5);
                TestMP(dacRight, 6);
                WriteDac(this.dacLeft, modRaw.MaxDAC, rawDelayMin);
            }

            if (KeepTesting()) {
                SetTestMajor("test mpi left");
                WriteDac(this.dacRight, 0, 2000);
                TestMP(dacLeft, 7);
                TestMP(dacLeft, 8);
                TestMP(dacLeft, 9);
                TestMP(dacLeft, 10);
                TestMP(dacLeft, 11);
                TestMP(dacLeft, 12);
                WriteDac(this.dacRight, modRaw.MaxDAC, rawDelayMin);
            }

            if (KeepTesting()) {
                SetTestMajor("test mpi for leaks");

                ThreadSleep(2000);

                // pause pump, since pressure rate is infinitely slow
                WriteDac(this.dacRight, 0, 0);
                WriteDac(this.dacLeft, 0, 2000);
                PortExpanderAnd(CModRaw.eIdxBits.pump);
                ThreadSleep(4000);
                WriteDac(this.dacPump, 0, 100);

                float right = modINF.PressureRawRight;
                float left = modINF.PressureRawLeft;

                // Bleeds both chambers down to at most 80 mmHg. The pump line is vented in 500 ms
                // pulses until it reads at most 70, then both chamber valves open into it for 300
                // ms, and this repeats after a 2 s settle.
                while (
                    right > 80.0f || left > 80.0f
                ) {
                    while (modINF.PressureRawPump > 70.0f) {
                        WriteDac(this.dacPump, modRaw.MaxDAC, rawDelayVariableValve);
                        WriteDac(this.dacPump, 0, 2000);
                        // need to debleed the ports to get results faster
                    }
                    WriteDac(this.dacRight, modRaw.MaxDAC, 0);
                    WriteDac(this.dacLeft, modRaw.MaxDAC, 300);
                    WriteDac(this.dacRight, 0, 0);
                    WriteDac(this.dacLeft, 0, 2000);
                    right = modINF.PressureRawRight;
                    left = modINF.PressureRawLeft;
                }

                // The pump line is then vented in pulses to at most 30 mmHg, and that reading is
                // logged as a pass for information.
                while (modINF.PressureRawPump > 30.0f) {
                    WriteDac(this.dacPump, modRaw.MaxDAC, rawDelayVariableValve);
                    WriteDac(this.dacPump, 0, 2000);
                }
                EventRaiseSelfTest((true), "pump pressure", modINF.PressureRawPump);

                ThreadSleep(10000);

                // After a 10 s hold, each chamber must still read above 10 mmHg. Ten seconds later
                // the drop is logged, always as a pass: right 42.0 then 39.5 gives 2.5.
                right = modINF.PressureRawRight;
                left = modINF.PressureRawLeft;
                EventRaiseSelfTest((right > 10.0f), "right > 10 mmHg", right);
                EventRaiseSelfTest((left > 10.0f), "left  > 10 mmHg", left);

                ThreadSleep(10000);

                float rightDelta = right - modINF.PressureRawRight;
                float leftDelta = left - modINF.PressureRawLeft;
                EventRaiseSelfTest((true), "leak rate per 10 seconds right", rightDelta);
                EventRaiseSelfTest((true), "leak rate per 10 seconds left", leftDelta);
            }

            // Closes the pump path and vents all chambers, even when a stop was requested.
            {
                PortExpanderAnd(CModRaw.eIdxBits.pump);
                OpenAllPumpChamberValves(rawDelayMin);
                ThreadSleep(5000);
                CloseAllPumpChamberValves(rawDelayMin);
            }
        }

        /*==============================================================================*/

        private void CreateThread() {
            // _threadRunning is set before Start so that the worker's first KeepTesting sees it.
            _thread = new Thread(ThreadFunc);
            _thread.Name = "DeviceSelfTest";
            _threadRunning = true;
            _thread.Start();
            _thread.Priority = ThreadPriority.Normal;
        }

        /// <summary>
        /// Clears the flag the worker reads in KeepTesting and ThreadSleep, then waits at most 1 s.
        /// A thread still running then keeps _thread, so a new start cannot run a second thread.
        /// </summary>
        private void KillThread() {
            if (_thread == null) { return; }
            // A second stop while a timed-out thread is still running returns here at once,
            // without waiting again.
            if (!_threadRunning) { return; }

            _threadRunning = false;
            if (_thread.Join(1000)) {
                _thread = null;
            }
        }

        private bool KeepTesting() {
            // Also false when the parent device is missing or not active, so a run stops at the
            // next check once the device is no longer active.
            return (_threadRunning && (parentMedDevice != null) && parentMedDevice.IsActive);
        }

        private void ThreadFunc() {
            try {
                // Code 0x1 carries the start time; the finally block ends the run with 0x5 and
                // then 0x2 carrying the end time.
                EventRaiseSelfTest(0x1, DateTime.Now.ToString());

                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                string vr = v.Revision == 0 ? "" : string.Format(".{0}", v.Revision);
                string s = string.Format("{0}.{1}.{2}{3}", v.Major, v.Minor, v.Build, vr);

                EventRaiseSelfTest(0x5, string.Empty);
                EventRaiseSelfTest(0x6, string.Format("AppName: {0}", Assembly.GetExecutingAssembly().GetName().Name));
                EventRaiseSelfTest(0x6, string.Format("AppVersion: {0}", s));
                EventRaiseSelfTest(0x6, string.Format("Manufactured By: {0}", parentMedDevice.deviceNameManufacturedBy));
                EventRaiseSelfTest(0x6, string.Format("Model: {0}", parentMedDevice.Model));
                EventRaiseSelfTest(0x6, string.Format("Version: {0}", parentMedDevice.Version));
                EventRaiseSelfTest(0x6, string.Format("Serial: {0}", parentMedDevice.Serial));
                EventRaiseSelfTest(0x6, string.Format("Internal: {0}", parentMedDevice.SerialInternal));
                EventRaiseSelfTest(0x6, string.Format("HostName: {0}", Dns.GetHostName()));

                // break if not plugged in
                if (KeepTesting()) {

                    // Each module is fetched by kind and cast with as. A missing module, or one of
                    // another type, yields null and the run fails with "find modules", and the
                    // return still runs the finally block.
                    modINF = CMedDevices.GetModule(lorsadex.data.scope.wave.eModule.INF, parentMedDevice) as IModInflator;
                    modDOP = CMedDevices.GetModule(lorsadex.data.scope.wave.eModule.DOP, parentMedDevice) as CModDoppler;
                    modPPG = CMedDevices.GetModule(lorsadex.data.scope.wave.eModule.PPG, parentMedDevice) as CModPPG;
                    modPVR = CMedDevices.GetModule(lorsadex.data.scope.wave.eModule.PVH, parentMedDevice) as CModPVR;
                    modRaw = CMedDevices.GetModule(lorsadex.data.scope.wave.eModule.RAW, parentMedDevice) as CModRaw;

                    if ((modINF == null) || (modDOP == null) || (modPPG == null) || (modPVR == null) || (modRaw == null)) {
                        EventRaiseSelfTest(0x4, "find modules");
                        return;
                    } else {

                        // from main menu ...power down all signalnal generating modules
                        modINF.Power(ePower.PowerDown);
                        modDOP.Power(ePower.PowerDown);
                        modPPG.Power(ePower.PowerDown);
                        modPVR.Power(ePower.PowerDown);
                        ThreadSleep(100);

                        // from main menu ...power up the inflator
                        modINF.Power(ePower.PowerUp);
                        ThreadSleep(100);

                        // default device dacs location
                        dacRight = 0;
                        dacLeft = 1;
                        dacPump = 2;
                    }
                }

                // run test
                // ... check that inflator status == none
                if (KeepTesting()) {
                    TestManifoldPump();
                }

                // ... check that inflator status == none
                if (KeepTesting()) {
                    TestManifoldMpi();
                }
            } catch (Exception e) {
                // Any exception ends the run and is only logged; the finally block still powers
                // down the modules and raises the end events.
                if (CLogger.Log != null) { CLogger.Log.Error(e); }
            } finally {
                try {
                    // from main menu ...power down all signalnal generating modules
                    if (modINF != null) { modINF.Power(ePower.PowerDown); }
                    if (modDOP != null) { modDOP.Power(ePower.PowerDown); }
                    if (modPPG != null) { modPPG.Power(ePower.PowerDown); }
                    if (modPVR != null) { modPVR.Power(ePower.PowerDown); }
                    EventRaiseSelfTest(0x5, string.Empty);
                    EventRaiseSelfTest(0x2, DateTime.Now.ToString());
                } catch (Exception e) {
                    if (CLogger.Log != null) { CLogger.Log.Error(e); }
                }
            }
        }

        private bool ThreadSleep(int millisecondsTimeout) {
            // Sleeps the full time even when a stop arrives. The return value only tells the
            // caller whether to go on, so a stop mostly takes effect at the next KeepTesting
            // check.
            Thread.Sleep(millisecondsTimeout);
            return _threadRunning;
        }

        /*==============================================================================*/
    }
}
