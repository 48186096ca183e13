/*
 * Displays a site's preferred waveform in a wave window and lets a letter key open a grading
 * dialog for that site's waves. RefreshData finds the site data and hands the preferred wave to
 * the window. For the first data index the data can come from another test named by the site's
 * ImportResting; otherwise it comes from this test. For left-side regions with MPI or TF wave
 * modality, IsTabStop is bound through a converter to the channel counts and the test's
 * config-change value. The grade is stored on the waves set that RefreshData loads, so the key
 * handler only acts once that set exists.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.scope.controls;

namespace lorsadex.controls
{
    //==========================================================

    public class CctlTestWave : CctlTestBaseButton
    {
        /// <summary>
        /// Shared by every wave control.
        /// </summary>
        private static CctlTestWave_CConverterIsTabStop ConverterIsTabStop = new CctlTestWave_CConverterIsTabStop();

        //------------------------------------------------------
        public CctlTestWave(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, int TabIndex, int ColumnIndex) : base(ParentCtlTest, Study, Test, Site, DataIndex, TabIndex, ColumnIndex)
        {
            // ctlData already exists here because its property initializer runs before any
            // constructor body.
            Content = ctlData;

            //------------------------------------------------------
            if (Site != null && Site.Region.IsAttribute(eRegionAttribute.Left) && (Test.GetModalityWave(Site) & (eModule.MPI | eModule.TF)) != 0)
            {
                //------------------------------------------------------
                MultiBinding b = new MultiBinding();
                b.Converter = ConverterIsTabStop;
                // With no Path, this passes the control itself, once.
                b.Bindings.Add(new Binding { Source = this, Mode = BindingMode.OneTime });
                // Without a Source, these paths resolve against the DataContext.
                b.Bindings.Add(new Binding { Path = new PropertyPath("ScopeWindow.ViewModel.ChannelsCountWave"), Mode = BindingMode.OneWay });
                b.Bindings.Add(new Binding { Path = new PropertyPath("ScopeWindow.ViewModel.ChannelsMax"), Mode = BindingMode.OneWay });
                // Included so the converter re-runs whenever this value changes.
                b.Bindings.Add(new Binding { Path = new PropertyPath("Test.ConfigChanged"), Mode = BindingMode.OneWay });
                SetBinding(Control.IsTabStopProperty, b);
            }
            RefreshData();
        }

        public override eAcquireMode AcquireModeSupported => eAcquireMode.Wave;

        //------------------------------------------------------
        public override void RefreshData()
        {
            // Cleared first so a failed lookup leaves no stale waves behind.
            waves = null;
            if (TestCtlRoot != null)
            {
                CSiteData sitedata = null;
                // On data index 0, a site with ImportResting set shows another test's waves
                // instead of its own.
                if (TestCtlRoot.DataIndex == 0 && Study != null && Study.Tests != null && Site != null && Site.ImportResting != eTestType.NotDefined)
                {
                    //------------------------------------------------------
                    // Use Resting Waves on 1st test for MPI
                    CTest test = Study.Tests.GetTest(Site.ImportResting, false);
                    if (test != null)
                    {
                        // The first site matching this site's acquire mode, location attribute and
                        // location is used; if none matches, nothing is shown.
                        List<CSite> sites = test.FindSites(false, false, Site.AcquireMode, Site.Region.LocationAttribute, Site.Region.Location);
                        if (sites != null && sites.Count > 0)
                        {
                            sitedata = test.GetSiteData(Study, sites[0]);
                        }
                    }
                }
                else
                {
                    // Every other case reads this test's own site data.
                    sitedata = Test.GetSiteData(Study, Site);
                }

                if (sitedata != null)
                {
                    // Waves are requested for the Wave mode and the root control's data index.
                    waves = sitedata.GetWaves(AcquireModeSupported, TestCtlRoot == null ? 0 : TestCtlRoot.DataIndex);
                }
            }

            // With no site data, both waves and wave are null and the window is given nothing to
            // draw.
            wave = waves == null ? null : waves.GetWave(eModality.Preferred);
            ctlData.SetWave(waves, wave, Test.GridSizeWidthMM);

            // HasData needs a preferred wave, not just a waves set.
            HasData = wave != null;
        }


        //------------------------------------------------------
        public ctlWaveWindow ctlData { get; private set; } = new ctlWaveWindow();


        //------------------------------------------------------
        private CWaves waves { get; set; }
        private CWave wave { get; set; }

        //------------------------------------------------------
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);

            // Only letters A to Z, with no modifier or with Shift, can open the grade dialog.
            if (key >= Key.A && key <= Key.Z)
            {
                if (e.KeyboardDevice.Modifiers == ModifierKeys.None || e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                {
                    if (Study != null && Test != null && TestCtlRoot != null && waves != null)
                    {
                        dlgGrade dlg = new dlgGrade();
                        string grade;
                        // An existing grade becomes the starting text, and the pressed letter is
                        // then ignored.
                        if (string.IsNullOrWhiteSpace(waves.Grade))
                        {
                            // Otherwise the letter's key name seeds the dialog, so Key.G gives
                            // "G".
                            grade = key.ToString();
                            if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                            {
                                grade = grade.ToUpper();
                            }
                        }
                        else
                        {
                            grade = waves.Grade;
                        }

                        // Doppler waves offer the Doppler grade list; any other modality, or no
                        // wave at all, offers the PVR list.
                        System.Collections.ObjectModel.ObservableCollection<string> gradeDictionary = (wave?.Modality == eModality.Doppler) ? CGlobalsLORSADEX.ConfigSettings.ConfigScope.GradeDoppler : CGlobalsLORSADEX.ConfigSettings.ConfigScope.GradePVR;
                        dlg.Init(Window.GetWindow(this), grade, gradeDictionary);
                        if (dlg.ShowDialog() == true)
                        {
                            // The accepted grade is written straight onto the waves set.
                            waves.Grade = dlg.ViewModel.Grade;

                            if (TestCtlRoot.ParentCtlTest != null)
                            {
                                TestCtlRoot.ParentCtlTest.MoveFocusNext();
                            }
                        }
                        // The letter is consumed whether the dialog was accepted or cancelled.
                        e.Handled = true;
                        return;
                    }
                }
            }

            // Keys not handled above, including letters when no waves are loaded, reach the base
            // handler.
            base.OnPreviewKeyDown(e);
        }
    }

}
