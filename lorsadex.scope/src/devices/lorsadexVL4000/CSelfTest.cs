/*
 * Runs a pneumatic self-test of a device's inflator manifold on a background thread and reports
 * each check to the parent device as a coded event. RequestSelfTest starts or stops the worker.
 * ThreadFunc first reports identification details, then looks up the modules, power-cycles them
 * and assigns the three valve DAC channels, and then runs the pump-manifold tests followed by the
 * MPI port tests. Each step drives valve DACs and port-expander bits through the raw module,
 * sleeps so the pressure can settle, and reads raw pressures from the inflator. Results go out as
 * code 3 (pass) or 4 (fail), with a message prefixed by the current test group. KeepTesting is
 * checked between groups, so a stop request takes effect only at the next check; the module fields
 * are usable only after ThreadFunc has filled them.
 */
using System;
using System.Threading;
using lorsadex.data.scope.wave;
using drabetia.share.utils;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Owns at most one worker thread at a time, and every hardware access in the test sequence
    /// happens on that thread.
    /// </summary>
    internal class CSelfTest
    {
        /// <summary>
        /// May be null; events are then dropped and KeepTesting returns false, so no test group
        /// runs.
        /// </summary>
        CMedDevice parentMedDevice;
        /// <summary>
        /// Stays null until ThreadFunc looks the modules up; the test helpers dereference these
        /// without checks.
        /// </summary>
        IModInflator modINF;
        CModDoppler modDOP;
        CModPPG modPPG;
        CModPVR modPVR;
        CModRaw modRaw;
        /// <summary>
        /// Default settle time in milliseconds after each DAC write or port-expander change.
        /// </summary>
        const int rawDelayMin = 200;
        /// <summary>
        /// Longer settle time used when stepping the pump valve, whose pressure takes longer to
        /// stabilise.
        /// </summary>
        const int rawDelayVariableValve = 500;
        /// <summary>
        /// Pump pressure for each tenth of MaxDAC on the pump valve, indexed by tenths (10 = full
        /// DAC). The pump valve test fills it from 10 downward, and the loop stops early once a
        /// reading exceeds 280.
        /// </summary>
        int[] pumpTable = new int[11];
        /// <summary>
        /// Channel numbers passed to DacExtSet; ThreadFunc sets them to 0, 1 and 2, and GetPressure
        /// compares against them to pick a sensor.
        /// </summary>
        int dacRight;
        int dacLeft;
        int dacPump;
        /// <summary>
        /// Prefix for every pass/fail message until the next SetTestMajor call.
        /// </summary>
        string TestMajor;
        Thread _thread;
        /// <summary>
        /// Cleared by KillThread as the stop signal; the worker reads it through KeepTesting and
        /// ThreadSleep.
        /// </summary>
        bool _threadRunning;

        internal CSelfTest(CMedDevice parentMedDevice)
        {
            this.parentMedDevice = parentMedDevice;
            _thread = null;
        }

        /// <summary>
        /// Only 1 starts a test, and a second 1 while a test thread is still running is ignored. Every other
        /// value, including unknown ones, stops a running test.
        /// </summary>
        internal void RequestSelfTest(int request)
        {
            switch (request)
            {
                case 1:
                    // Starts a new worker only when none exists or the previous one has finished,
                    // because KillThread may keep a reference to a thread that is still running.
                    if (_thread == null || !_thread.IsAlive)
                    {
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

        private void EventRaiseSelfTest(int code, string msg)
        {
            // Without a parent the event is dropped silently.
            if (parentMedDevice != null)
            {
                parentMedDevice.EventRaiseSelfTest(code, msg);
            }
        }

        private void EventRaiseSelfTest(bool resultPassFail, string testMinor, object resultTest)
        {
            // Builds messages such as "test zero pressure: right (3.2)" from the group, the check
            // name and the measured value.
            var msg = string.Format("{0}: {1} ({2})", TestMajor, testMinor, resultTest.ToString());
            EventRaiseSelfTest(PassFail(resultPassFail), msg);
        }

        private int PassFail(bool result)
        {
            // Code 3 means pass and 4 means fail; ThreadFunc uses these same codes directly.
            return result ? 3 : 4;
        }

        private void SetTestMajor(string TestMajor)
        {
            this.TestMajor = TestMajor;
            // Code 5 with an empty message marks the start of a new test group.
            EventRaiseSelfTest(5, string.Empty);
        }

        private void SwapValves(ref int valveA, ref int valveB)
        {
            //------------------------------------
            // Even/Odd swap
            //
            var tmp = valveA;
            valveA = valveB;
            valveB = tmp;
        }

        /// <summary>
        /// The sleep after the write lets the pressure follow the valve; passing 0 allows several
        /// channels to change back to back.
        /// </summary>
        void WriteDac(int dac, short bits, int millisecondsTimeout = rawDelayMin)
        {
            modRaw.DacExtSet(dac, bits);
            ThreadSleep(millisecondsTimeout);
        }

        private void OpenAllPumpChamberValves(int millisecondsTimeout = rawDelayMin)
        {
            // The first two writes do not wait, so all three valves open together and the single
            // delay on the pump write covers them all.
            WriteDac(dacRight, modRaw.MaxDAC, 0);
            WriteDac(dacLeft,  modRaw.MaxDAC, 0);
            WriteDac(dacPump,  modRaw.MaxDAC, millisecondsTimeout);
        }

        private void CloseAllPumpChamberValves(int millisecondsTimeout = rawDelayMin)
        {
            // Same back-to-back pattern as opening: both side valves and then the pump valve
            // close, followed by one delay.
            WriteDac(dacRight, 0, 0);
            WriteDac(dacLeft,  0, 0);
            WriteDac(dacPump,  0, millisecondsTimeout);
        }

        private void PortExpanderOr(CModRaw.eIdxBits IdxBits)
        {
            // The tests use this to switch on the pump or connect an MPI port, and then call
            // PortExpanderAnd with the same bit to undo it.
            modRaw.PortOrBits((int)IdxBits);
            ThreadSleep(rawDelayMin);
        }

        private void PortExpanderAnd(CModRaw.eIdxBits IdxBits)
        {
            modRaw.PortAndBits((int)IdxBits);
            ThreadSleep(rawDelayMin);
        }

        /// <summary>
        /// Polls about once a second and gives up after about 10 seconds without telling the
        /// caller, so tests then proceed whether or not the inflator is idle.
        /// </summary>
        private void WaitForInflatorToIdle()
        {
            //-----------------------------
            // wait for 10 seconds maximum
            //
            int retryAttempts = 10;

            // The post-decrement runs the body 10 times; for example, if the state is idle at the
            // third poll, the loop returns after about 3 seconds.
            while (retryAttempts-- > 0)
            {
                ThreadSleep(1000);
                //-------------------------------------------------
                // Stop waiting as soon as the inflator is idle
                //
                if (modINF.DeviceState == eCommandInf.CmdIdle)
                {
                    break;
                }
            }
        }



        void TestDummy()
        {
            // Stops early if a stop was requested during the sleep; otherwise it emits one pass
            // and one fail event with fixed text.
            if (!ThreadSleep(1000))
            {
                return;
            }
            EventRaiseSelfTest(3, "sample test1");
            EventRaiseSelfTest(4, "sample test2");
        }

        /// <summary>
        /// Find the lowest DAC value that hits one of the pressure targets.
        /// </summary>
        /// <param name="targetPressure"></param>
        private void RaisePumpPressure(int targetPressure)
        {
            //-------------------------
            // Get a starting dac target.
            //should be in the ballpark.
            short dacBits = GetBestPumpDac(targetPressure);

            //-------------------------
            // Raise the pressure.
            //
            WriteDac(dacPump, dacBits);
            // Waits ten times the default settle time (2 s) before the first pressure check.
            ThreadSleep(rawDelayMin * 10);
            //----------------------------------------------------
            //As long as we are lower.. keep adjusting.
            //
            while (modINF.PressureRawPump < targetPressure)
            {
                // Each step lowers the DAC by one hundredth of the recorded pump crack value; for
                // example, a dacCrackPp of 1600 gives steps of 16.
                dacBits = (short)(dacBits - (dacCrackPp / 100));
                if (dacBits < 0)
                {
                    // Stops once the DAC value would go negative, even if the target pressure has
                    // not been reached.
                    break;
                }
                WriteDac(dacPump, dacBits);
                ThreadSleep(100);
            }
        }

        /// <summary>
        /// Retrieve the best pump DAC value.
        /// </summary>
        /// <param name="targetPressure"></param>
        /// <returns></returns>
        private short GetBestPumpDac(int targetPressure)
        {
            //----------------------------------------------
            // Get the best entry for our target pressure.
            //
            int percent = pumpTable.Length;
            // The scan starts at index 10 (the pre-decrement of 11) and walks down, stopping at
            // the highest index whose recorded pressure exceeds the target.
            while (percent-- > 0)
            {
                if (pumpTable[percent] > targetPressure)
                {
                    break;
                }
            }

            // If no entry exceeds the target, the loop leaves percent at -1, and it is clamped to
            // 0 so the result is a DAC value of 0.
            if (percent < 0)
            {
                percent = 0;
            }

            // Converts the tenth back into a DAC value; for example, with a MaxDAC of 1000 and
            // pumpTable[7] as the first match, the result is 700.
            return (short)((modRaw.MaxDAC * percent)/10); 
        }

        public float BleedPressure { get; private set; }

        // Valve DACS recorded by this class
        public short dacCrackRt { get; private set; }
        /// <summary>
        /// Set by the valve crack test to the first DAC step at which that valve let pressure
        /// through; 0 means not found.
        /// </summary>
        public short dacCrackLt { get; private set; }
        public short dacCrackPp { get; private set; }

        /// <summary>
        /// Runs five groups in order: safety valve and right/left mapping, zero pressure, pump
        /// chamber leak, valve crack and pump valve. The leak group leaves pressure trapped in the
        /// pump chamber, and the crack group uses that trapped pressure instead of pumping again.
        /// </summary>
        void TestManifoldPump()
        {
            // Puts the inflator into a neutral state (cuff and port masks off) and waits for it to
            // go idle before SetEqualToDevice prepares the raw module for direct DAC control.
            modPVR.Power(ePower.CmdOn);
            modPVR.SetSides(1, 1);
            modINF.PortSet(CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off, CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off);
            WaitForInflatorToIdle();
            Thread.Sleep(1000);

            modRaw.SetEqualToDevice();

            if (KeepTesting())
            {
                SetTestMajor("test safety valve, rt/lt mapping");

                // Venting every chamber first gives near-zero readings to check against.
                OpenAllPumpChamberValves();
                ThreadSleep(1000);

                #region if data and default zero
                float dataPump = modINF.PressureRawPump;
                float dataRight = modINF.PressureRawRight;
                float dataLeft = modINF.PressureRawLeft;
                //
                EventRaiseSelfTest(dataPump < 5, "pump < 5", dataPump);
                EventRaiseSelfTest(dataRight < 5, "right < 5", dataRight);
                EventRaiseSelfTest(dataLeft < 5, "left < 5", dataLeft);
                //
                #endregion
                CloseAllPumpChamberValves();
                ThreadSleep(1000);

                // Opening only the right valve before the pump bit is set means pump pressure can
                // reach only the right sensor, which confirms the right/left channel mapping.
                WriteDac(dacRight, modRaw.MaxDAC);
                ThreadSleep(1000);
                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(3000);
                #region if pump goes right
                dataPump = modINF.PressureRawPump;
                dataRight = modINF.PressureRawRight;
                dataLeft = modINF.PressureRawLeft;
                //
                EventRaiseSelfTest(dataPump > 300, "pump > 300", dataPump);
                // The right chamber must read between 250 and 325 while the left stays under 5.
                EventRaiseSelfTest(dataRight > 250 && dataRight < 325, "rt > 250 && < 325 mmHg (target 295 mmHg)", dataRight);
                EventRaiseSelfTest(dataLeft < 5, "left < 5", dataLeft);
                //
                #endregion

                WriteDac(dacLeft, modRaw.MaxDAC);
                ThreadSleep(1000);
                //----------------
                //swap right valve
                //----------------
                WriteDac(dacRight, 0);
                ThreadSleep(3000);
                #region if pump goes left
                dataLeft = modINF.PressureRawLeft;
                EventRaiseSelfTest(dataLeft > 250 && dataLeft < 325, "lt > 250 && < 325 mmHg (target 295 mmHg)", dataLeft);
                #endregion
            }

            if (KeepTesting())
            { 
                SetTestMajor("test zero pressure");

                // Turns the pump off and vents everything for 4 seconds before checking that all
                // three sensors read near zero.
                PortExpanderAnd(CModRaw.eIdxBits.pump);
                OpenAllPumpChamberValves(4000);

                EventRaiseSelfTest(modINF.PressureRawRight < 5, "right", modINF.PressureRawRight);
                EventRaiseSelfTest(modINF.PressureRawLeft  < 5, "left",  modINF.PressureRawLeft);
                EventRaiseSelfTest(modINF.PressureRawPump  < 5, "pump",  modINF.PressureRawPump);
            }

            if (KeepTesting())
            {
                SetTestMajor("test pump chamber for leaks");
                
                CloseAllPumpChamberValves(1000);

                // Drives the pump valve just above half scale, runs the pump briefly, then closes
                // the valve and stops the pump, trapping pressure in the pump chamber only.
                WriteDac(dacPump, (short)(modRaw.MaxDAC / 2 + 1), rawDelayVariableValve);
                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(rawDelayVariableValve);
                WriteDac(dacPump, 0, rawDelayVariableValve/10);
                PortExpanderAnd(CModRaw.eIdxBits.pump);
                ThreadSleep(rawDelayVariableValve * 8);

                float pressureRight = modINF.PressureRawRight;
                float pressureLeft  = modINF.PressureRawLeft;
                float pressurePump  = modINF.PressureRawPump;

                EventRaiseSelfTest(pressureRight < 5, "right", pressureRight);
                EventRaiseSelfTest(pressureLeft  < 5, "left",  pressureLeft);
                // The side chambers must stay vented while the pump chamber holds more than 20.
                EventRaiseSelfTest(pressurePump  > 20, "pump",  pressurePump);

                ThreadSleep(1000);
                pressurePump  = modINF.PressureRawPump;
                EventRaiseSelfTest(pressurePump > 20, "pump",  pressurePump);

                //----------------------
                // Pumped up and healthy
                // Wait about 10 seconds
                //
                for (int ms10sec = 0; ms10sec < 10; ms10sec++)
                {
                    ThreadSleep(1000);
                }
                // Leak values are the earlier reading minus the later one, so a positive value is
                // a pressure drop; for example, 30.0 falling to 29.4 gives 0.6.
                var leakRight = pressureRight;
                var leakLeft  = pressureLeft;
                var leakPump  = pressurePump;
                //
                pressureRight = modINF.PressureRawRight;
                pressureLeft  = modINF.PressureRawLeft;
                pressurePump  = modINF.PressureRawPump;
                //
                leakRight -= pressureRight;
                leakLeft  -= pressureLeft;
                leakPump  -= pressurePump;

                EventRaiseSelfTest(pressureRight  < 5, "leak  right < 5 mmHg",  pressureRight);
                EventRaiseSelfTest(pressureLeft   < 5, "leak left  < 5 mmHg",   pressureLeft);
                EventRaiseSelfTest(pressurePump  > 20, "leak pump  > 20 mmHg",  pressurePump);
                EventRaiseSelfTest(leakRight      < 1, "leak rate per 10 seconds right < 1 mmHg", leakRight);
                EventRaiseSelfTest(leakLeft       < 1, "leak rate per 10 seconds left  < 1 mmHg", leakLeft); 
                EventRaiseSelfTest(true,                                                          "leak rate per 10 seconds pump",  leakPump);  //we allow any pressure drop for the pump      
            }
            
            

            if (KeepTesting())
            {
                // No pumping happens in this group; it depends on the pressure the leak test left
                // trapped in the pump chamber.
                SetTestMajor("test valve crack");
                //--------------------------
                // Make sure we are tested
                //
                float pressureRight = modINF.PressureRawRight;
                float pressureLeft = modINF.PressureRawLeft;
                float pressurePump = modINF.PressureRawPump;
                //
                EventRaiseSelfTest(pressureRight < 5, "right", pressureRight);
                EventRaiseSelfTest(pressureLeft < 5, "left", pressureLeft);
                EventRaiseSelfTest(pressurePump > 20, "pump", pressurePump);

                // find valve DAC values for crack
                //of course... we need to fill the pump 
                //before we can crack the valves.
                var byDacMin = (short)16;
               var byStart = (short)800;
                // Raises both side valve DACs together from 800 in steps of 16, up to MaxDAC/2. A
                // side's crack point is the first DAC at which its pressure rises by more than 1
                // above the baseline; that valve is then closed and no longer driven. The crack
                // fields are reset before the search, so each run finds its own values.
                dacCrackRt = 0;
                dacCrackLt = 0;
                dacCrackPp = 0;
                while (byStart < (modRaw.MaxDAC/2) && (dacCrackRt == 0 || dacCrackLt == 0))
                {
                    //-------------------
                    // Open if not open.
                    //
                    if (dacCrackRt == 0)
                    {
                        WriteDac(dacRight, byStart);
                    }

                    if (dacCrackLt == 0)
                    {
                        WriteDac(dacLeft, byStart);
                    }
                    //---------------------------------
                    // Check to see if we found crack.
                    //
                    if (dacCrackRt == 0)
                    {
                        // Each side's pressure must rise more than 1 above the baseline taken
                        // before the loop; the only wait per step is WriteDac's default settle
                        // time.
                        if (modINF.PressureRawRight - pressureRight > 1)
                        {
                            dacCrackRt = byStart;
                            WriteDac(dacRight, 0);
                        }
                    }
                    if (dacCrackLt == 0)
                    {
                        if (modINF.PressureRawLeft - pressureLeft > 1)
                        {
                            dacCrackLt = byStart;
                            WriteDac(dacLeft, 0);
                        }
                    }

                    //------------------------
                    // Increase our potential
                    // end point.
                    //
                    byStart += byDacMin;
                }

                // The crack DACs are reported in four-digit hex; for example, 800 becomes "0320".
                EventRaiseSelfTest(dacCrackRt > 0, "dacCrackRt found", dacCrackRt.ToString("x4"));
                EventRaiseSelfTest(dacCrackLt > 0, "dacCrackLt found", dacCrackLt.ToString("x4"));

                //--------------------------
                // Make sure we are tested
                // pump hasn't leaked while
                // we had those other valves
                // open.
                //
                pressurePump = modINF.PressureRawPump;
                // Rechecks the pump chamber, because opening the side valves could have drawn
                // pressure from it.
                EventRaiseSelfTest(pressurePump > 20, "pump", pressurePump);

                pressureRight = modINF.PressureRawRight;
                pressureLeft = modINF.PressureRawLeft;
                pressurePump = modINF.PressureRawPump;
                //-------------------------------------
                // Try to find the pressure pump crack.
                //
                byStart = (short)800;
                // Steps the pump valve from 800 in increments of 16. The crack point is the first
                // step at which pump chamber pressure falls more than 5 below the baseline, and
                // the valve is left at that value until the next group closes it.
                while (byStart < (modRaw.MaxDAC / 2) && dacCrackPp == 0)
                {
                    //------------------------------------
                    // Open if not open.
                    //
                    WriteDac(dacPump, byStart);
                    //-------------------------
                    // Is it cracked? We are 
                    // looking for a 5mmHG difference
                    // in the pump chamber itself.
                    //
                    float pressurePumpTest = modINF.PressureRawPump;

                    if (dacCrackPp == 0)
                    {
                        if (pressurePump - pressurePumpTest > 5)
                        {
                            dacCrackPp = byStart;
                        }
                    }
                    //------------------------
                    // Increase our potential
                    // end point.
                    //
                    byStart += byDacMin;
                }
                EventRaiseSelfTest(dacCrackPp > 0, "dacCrackPp found", dacCrackPp.ToString("x4"));
            }

            if (KeepTesting())
            {
                // Records how pump pressure responds to the pump valve DAC and fills pumpTable for
                // GetBestPumpDac.
                SetTestMajor("test pump valve");
                CloseAllPumpChamberValves();

                short pumpFill = modRaw.MaxDAC;
                ThreadSleep(rawDelayMin);
                WriteDac(dacPump, pumpFill);
                ThreadSleep(rawDelayMin);
                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(rawDelayVariableValve);
                float pressurePump = modINF.PressureRawPump;
                // The full-DAC reading goes in the top slot and must lie between 10 and 295.
                pumpTable[10] = (int)pressurePump;
                EventRaiseSelfTest(pressurePump < 295 && pressurePump > 10, "295>full flow mmHg>10", pressurePump);

                // Steps down from 90% to 10% of MaxDAC, and each reading must be higher than the
                // full-DAC reading.
                for (int percent = 9; percent > 0; percent--)
                {
                    pumpFill = (short)((modRaw.MaxDAC * percent) / 10);
                    WriteDac(dacPump, pumpFill);
                    ThreadSleep(rawDelayVariableValve);
                    pressurePump = modINF.PressureRawPump;

                    pumpTable[percent] = (int)pressurePump;

                    EventRaiseSelfTest(pumpTable[percent] > pumpTable[10], string.Format("{0:f1} x full flow mmHg", (double)percent / 10), pressurePump);
                    // Stops once the pressure exceeds 280; for example, a reading of 285 at 70%
                    // leaves entries 6 to 1 unchanged.
                    if (pressurePump > 280)
                    {
                        break;
                    }
                }
            }

            // Runs even after a stop request: turns the pump off, vents all chambers for 2
            // seconds, then closes them.
            PortExpanderAnd(CModRaw.eIdxBits.pump);
            OpenAllPumpChamberValves();
            ThreadSleep(2000);
            CloseAllPumpChamberValves();
        }

        string formatMpiGT(int port)
        {
            return string.Format("MP {0} pressure > 40 mmHg", port );
        }

        string formatMpiLT(int port, int mmHg)
        {
            return string.Format("MP {0} pressure < {1} mmHg", port, mmHg);
        }

        /// <summary>
        /// Maps a DAC channel to the sensor of the same chamber, and returns 0 for any other
        /// channel.
        /// </summary>
        float GetPressure(int dacSide)
        {
            if (dacSide == dacRight)
            {
                return modINF.PressureRawRight;
            }
            if (dacSide == dacLeft)
            {
                return modINF.PressureRawLeft;
            }
            if (dacSide == dacPump)
            {
                return modINF.PressureRawPump;
            }
            return 0;
        }

        /// <summary>
        /// Accepts ports 1 to 12 and returns without any event for other values. It requires more
        /// than 40 on the side, opens the port for 1 second, expects the pressure to drop below
        /// half of the first reading, and then closes the port.
        /// </summary>
        void TestMP(int dacSide, int port)
        {
            if (!KeepTesting())
            {
                return;
            }
            CModRaw.eIdxBits eIdx;
            switch(port)
            {
                case 1: eIdx = CModRaw.eIdxBits.mp1; break;
                case 2: eIdx = CModRaw.eIdxBits.mp2; break;
                case 3: eIdx = CModRaw.eIdxBits.mp3; break;
                case 4: eIdx = CModRaw.eIdxBits.mp4; break;
                case 5: eIdx = CModRaw.eIdxBits.mp5; break;
                case 6: eIdx = CModRaw.eIdxBits.mp6; break;
                case 7: eIdx = CModRaw.eIdxBits.mp7; break;
                case 8: eIdx = CModRaw.eIdxBits.mp8; break;
                case 9: eIdx = CModRaw.eIdxBits.mp9; break;
                case 10: eIdx = CModRaw.eIdxBits.mp10; break;
                case 11: eIdx = CModRaw.eIdxBits.mp11; break;
                case 12: eIdx = CModRaw.eIdxBits.mp12; break;
                default: 
                    return;
            }
            float pressure = GetPressure(dacSide);

            EventRaiseSelfTest(pressure > 40, formatMpiGT(port), pressure);
            PortExpanderOr(eIdx);
            ThreadSleep(1000);

            // Half of the first reading, truncated; for example, 85.6 gives a limit of 42.
            var mmHg = (int)(pressure/2);
            float pressureTest = GetPressure(dacSide);
            EventRaiseSelfTest(pressureTest < mmHg, formatMpiLT(port, mmHg), pressureTest);
            PortExpanderAnd(eIdx);
            ThreadSleep(1000);
        }

        /// <summary>
        /// Checks each MPI port by venting it from a pressurised side, then checks that both sides
        /// hold trapped pressure, and finally vents everything.
        /// </summary>
        void TestManifoldMpi()
        {
            modPVR.Power(ePower.CmdOn);
            modPVR.SetSides(1, 1);
            modINF.PortSet(CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off, CModuleInflator.eCuffMask.Off, CModuleInflator.ePortMask.Off);
            //--------------------------------
            // Wait for inflator to be in
            // control.
            WaitForInflatorToIdle();
            //------------------------------
            // Open up pump, keep things
            // stable.
            OpenAllPumpChamberValves();

            if (KeepTesting())
            {
                // With every valve open and the pump running, the pump chamber should still build
                // more than 30.
                PortExpanderOr(CModRaw.eIdxBits.pump);
                ThreadSleep(2000);
                EventRaiseSelfTest(modINF.PressureRawPump > 30, "bleed w/pump > 30 mmHg", modINF.PressureRawPump);
            }

            if (KeepTesting())
            {
                // Closing the left valve makes the pump feed only the right side for ports 1, 2,
                // 3, 7, 8 and 9; the left valve is reopened afterwards.
                SetTestMajor("test mpi right");
                WriteDac(dacLeft, 0);
                ThreadSleep(2000);
                TestMP(dacRight, 1);
                TestMP(dacRight, 2);
                TestMP(dacRight, 3);
                TestMP(dacRight, 7);
                TestMP(dacRight, 8);
                TestMP(dacRight, 9);
                WriteDac(dacLeft, modRaw.MaxDAC);
            }
            if (KeepTesting())
            {
                // This mirrors the right-side group: the right valve is closed while ports 4, 5,
                // 6, 10, 11 and 12 are tested from the left side.
                SetTestMajor("test mpi left");
                WriteDac(dacRight, 0);
                ThreadSleep(2000);
                TestMP(dacLeft, 4);
                TestMP(dacLeft, 5);
                TestMP(dacLeft, 6);
                TestMP(dacLeft, 10);
                TestMP(dacLeft, 11);
                TestMP(dacLeft, 12);
                WriteDac(dacRight, modRaw.MaxDAC);
            }

            if (KeepTesting())
            {
                // Closes both side valves to trap pressure and stops the pump, then lets the
                // pressure settle for 4 seconds.
                SetTestMajor("test mpi for leaks");
                ThreadSleep(2000);
                WriteDac(dacRight, 0,  0);
                WriteDac(dacLeft,  0,  2000);
                PortExpanderAnd(CModRaw.eIdxBits.pump);
                ThreadSleep(4000);
                var right = modINF.PressureRawRight;
                var left  = modINF.PressureRawLeft;
                // If either side is above 100, the pump valve is pulsed open and closed, and then
                // both side valves are opened for a second and closed again. The sides are then
                // re-read, so the leak baseline comes after this release.
                if (right > 100 || left > 100)
                {
                    //
                    // open
                    //
                    WriteDac(dacPump,  modRaw.MaxDAC, 1000);
                    WriteDac(dacPump,  0,             1000);
                    WriteDac(dacRight, modRaw.MaxDAC, 0);
                    WriteDac(dacLeft,  modRaw.MaxDAC, 1000);
                    WriteDac(dacRight, 0,             0);
                    WriteDac(dacLeft,  0,             2000);
                    right = modINF.PressureRawRight;
                    left  = modINF.PressureRawLeft;
                }
                // The leak rate is the drop over these 10 seconds; pass/fail depends only on more
                // than 10 remaining, and the rates are always reported as passes.
                ThreadSleep(10000);
                var rightTest = right - modINF.PressureRawRight;
                var leftTest  = left  - modINF.PressureRawLeft;
                EventRaiseSelfTest(right > 10, "leak  right > 10 mmHg", right);
                EventRaiseSelfTest(left > 10,  "leak left  > 10 mmHg", left);
                EventRaiseSelfTest(true,       "leak rate per 10 seconds right", rightTest);
                EventRaiseSelfTest(true,       "leak rate per 10 seconds left",  leftTest);
            }

            // Closes the pump path and vents all chambers, even when a stop was requested.
            {
                PortExpanderAnd(CModRaw.eIdxBits.pump);
                OpenAllPumpChamberValves();
                ThreadSleep(5000);
                CloseAllPumpChamberValves();
            }
        }

        private void CreateThread()
        {
            // _threadRunning is set before Start, so the worker's first KeepTesting call already
            // sees true; the priority is set after the thread has started.
            _thread = new Thread(new ThreadStart(ThreadFunc));
            _thread.Name = "DeviceSelfTest";
            _threadRunning = true;
            _thread.Start();
            _thread.Priority = ThreadPriority.Normal;
        }

        private void KillThread()
        {
            // Waits only one second for the thread to finish. The thread sees the stop only
            // between steps, so it may still be running after that second; _thread is then kept
            // so that a new request cannot start a second thread while it runs.
            if (_thread != null && _threadRunning)
            {
                // Clearing the flag is the only stop signal the worker sees.
                _threadRunning = false;
                if (_thread.Join(1000))
                {
                    _thread = null;
                }
            }
        }


        private bool KeepTesting()
        {
            // A test continues only while no stop was requested and the parent exists and reports
            // itself active.
            return _threadRunning && parentMedDevice != null && parentMedDevice.IsActive;
        }

        /// <summary>
        /// Any exception is logged and ends the run; the finally block powers off whichever modules
        /// were found and always emits code 5 and then code 2 with a timestamp, including after an
        /// early return.
        /// </summary>
        void ThreadFunc()
        {
            try
            {
                // Code 1 marks the start of the run, and code 6 lines carry identification
                // details.
                EventRaiseSelfTest(1, DateTime.Now.ToString());

                Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                string revision = (ver.Revision == 0) ? "" : string.Format(".{0}", ver.Revision);
                string version = string.Format("{0}.{1}.{2}{3}", ver.Major, ver.Minor, ver.Build, revision);

                EventRaiseSelfTest(5, string.Empty);
                EventRaiseSelfTest(6, string.Format("AppName: {0}",              System.Reflection.Assembly.GetExecutingAssembly().GetName().Name));
                EventRaiseSelfTest(6, string.Format("AppVersion: {0}",           version));
                EventRaiseSelfTest(6, string.Format("Manufactured By: {0}",      parentMedDevice.deviceNameManufacturedBy));
                EventRaiseSelfTest(6, string.Format("Model: {0}",                parentMedDevice.Model));
                EventRaiseSelfTest(6, string.Format("Version: {0}",              parentMedDevice.Version));
                EventRaiseSelfTest(6, string.Format("Serial: {0}",               parentMedDevice.Serial));
                EventRaiseSelfTest(6, string.Format("Internal: {0}",             parentMedDevice.SerialInternal));
                EventRaiseSelfTest(6, string.Format("HostName: {0}",             System.Net.Dns.GetHostName()));

                // If a stop arrives before this point, the modules are never looked up, and the
                // later calls to KeepTesting prevent the tests from using the null fields.
                if (KeepTesting())
                {
                    modINF = CMedDevices.GetModule(eModule.Inflator, parentMedDevice) as IModInflator;
                    modDOP = CMedDevices.GetModule(eModule.Doppler, parentMedDevice) as CModDoppler;
                    modPPG = CMedDevices.GetModule(eModule.PPG, parentMedDevice) as CModPPG;
                    modPVR = CMedDevices.GetModule(eModule.VRef, parentMedDevice) as CModPVR;
                    modRaw = CMedDevices.GetModule(eModule.Raw, parentMedDevice) as CModRaw;

                    // If any module is missing, the run reports a failure for "find modules" and
                    // ends; the finally block still runs.
                    if (modINF == null || modDOP == null || modPPG == null || modPVR == null || modRaw == null)
                    {
                        EventRaiseSelfTest(4, "find modules");
                        return;
                    }

                    // Power-cycles all four modules, then switches only the inflator back on, with
                    // a 100 ms pause before and after.
                    modINF.Power(ePower.CmdOff);
                    modDOP.Power(ePower.CmdOff);
                    modPPG.Power(ePower.CmdOff);
                    modPVR.Power(ePower.CmdOff);

                    ThreadSleep(rawDelayMin/2);

                    modINF.Power(ePower.CmdOn);

                    ThreadSleep(rawDelayMin/2);

                    dacRight = 0;
                    dacLeft = 1;
                    dacPump = 2;
                }

                if (KeepTesting()) { TestManifoldPump();        }
                if (KeepTesting()) { TestManifoldMpi();         }
            }
            catch (Exception ex)
            {
                if (CLogger.Log != null)
                {
                    CLogger.Log.Error(ex);
                }
            }
            finally
            {
                try
                {
                    // The null checks cover runs that stopped before the module lookup or during
                    // it.
                    if (modINF != null) modINF.Power(ePower.CmdOff);
                    if (modDOP != null) modDOP.Power(ePower.CmdOff);
                    if (modPPG != null) modPPG.Power(ePower.CmdOff);
                    if (modPVR != null) modPVR.Power(ePower.CmdOff);

                    EventRaiseSelfTest(5, string.Empty);
                    EventRaiseSelfTest(2, DateTime.Now.ToString());
                }
                catch (Exception ex)
                {
                    if (CLogger.Log != null)
                    {
                        CLogger.Log.Error(ex);
                    }
                }

            }
        }

        /// <summary>
        /// Always sleeps the full time regardless of a stop request, then returns whether the run
        /// should continue; most callers ignore the result.
        /// </summary>
        bool ThreadSleep(int millisecondsTimeout)
        {
            Thread.Sleep(millisecondsTimeout);
            return _threadRunning;
        }

    }
}
