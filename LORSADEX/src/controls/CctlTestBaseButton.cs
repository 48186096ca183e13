/*
 * Base for test buttons that show one site's wave results, each tied to a study, test, site and
 * data slot through a CTestCtlRoot. A multi-binding on Visibility re-runs the site visibility
 * converter when HasData or ConfigChanged changes. Focus turns the background yellow and losing it
 * turns it white. A left press on an already focused button starts a drag carrying its waves;
 * dropping on another button with the same acquire mode saves those waves into the target slot,
 * writes the target's previous waves into the source slot, and asks the parent to update both
 * controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using drabetia.share.utils;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.controls
{
    /// <summary>Extends CctlBaseButton for use in a test.</summary>
    /// <remarks>
    /// It may have a binding to the results of the associated wave.
    /// It supports dragging and dropping.
    /// </remarks>
    public abstract class CctlTestBaseButton : CctlBaseButton, ITestControls, ITestControlsDragDrop
    {
        #region Drag-Drop Class
        /// <summary>
        /// Drag payload: the source button, which the target uses to compare acquire modes and to
        /// write back its displaced waves, and the waves read from the source when the drag
        /// started.
        /// </summary>
        public class CDragDropWave
        {
            internal CctlTestBaseButton src { get; set; }
            internal CWaves Waves { get; set; }
        }
        #endregion

        #region Constructors / Destructors
        public CctlTestBaseButton(ICtlTest ParentCtlTest, CStudy Study, CTest Test, CSite Site, int DataIndex, int TabIndex, int ColumnIndex)
        {
            this.Study = Study;
            this.Test = Test;
            this.Site = Site;
            this.TestCtlRoot = new CTestCtlRoot(ParentCtlTest, Site, this, DataIndex, ColumnIndex);

            /* For use in event handlers. */
            this.Tag = TestCtlRoot;
            /* Focus support */
            this.TabIndex = TabIndex;
            // A button on data slot 0 of a site with an imported resting test is read-only and
            // cannot take focus; since a drag starts only from a focused button, such a button can
            // neither start a drag nor accept a drop.
            this.IsReadOnly = (TestCtlRoot != null) && (TestCtlRoot.DataIndex == 0) && (Site != null) && (Site.ImportResting != eTestType.NotDefined);
            this.Focusable = (!this.IsReadOnly);
            this.Background = Brushes.White;
            /* Appearance */
            this.Margin = new Thickness(1);
            this.Padding = new Thickness(0);
            /* Support for dragging / dropping */
            this.AllowDrop = true;
            this.HorizontalAlignment = HorizontalAlignment.Left;
            /* Event Handlers */
            this.GotFocus += new RoutedEventHandler(CctlTestBaseButton_GotFocus);
            this.LostFocus += new RoutedEventHandler(CctlTestBaseButton_LostFocus);
            this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(CctlTestBaseButton_PreviewMouseLeftButtonDown);
            this.DragOver += new DragEventHandler(CctlTestBaseButton_DragOver);
            this.Drop += new DragEventHandler(CctlTestBaseButton_Drop);

            // Values are [0] this button, read once; [1] HasData, re-read on each change; [2]
            // Test.ConfigChanged, which has no Source and so resolves through the DataContext. The
            // converter uses only the button, so [1] and [2] serve to trigger re-evaluation.
            MultiBinding data = new MultiBinding();
            data.Converter = ConverterSiteVisibility;
            data.Bindings.Add(new Binding(".") { Source = this, Mode = BindingMode.OneTime });
            data.Bindings.Add(new Binding("HasData") { Source = this, Mode = BindingMode.OneWay });
            data.Bindings.Add(new Binding("Test.ConfigChanged") { Mode = BindingMode.OneWay });
            this.SetBinding(Button.VisibilityProperty, data);
        }

        /// <summary>
        /// Each derived button supplies how its display is reloaded; nothing in this class calls
        /// it.
        /// </summary>
        public abstract void RefreshData();
        #endregion

        #region Event Handlers
        private void CctlTestBaseButton_GotFocus(object sender, RoutedEventArgs e)
        {
            SetSelectedDecoration();
        }
        private void CctlTestBaseButton_LostFocus(object sender, RoutedEventArgs e)
        {
            ClearSelectedDecoration();
        }

        /// <summary>
        /// Dragging only from a button that already has focus means the first press selects it and
        /// a later press drags; DoDragDrop blocks until the drop completes or is cancelled.
        /// </summary>
        private void CctlTestBaseButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((Study != null) && (Test != null) && (TestCtlRoot != null))
            {
                DependencyObject dependencyObject = sender as DependencyObject;
                if ((dependencyObject != null) && (dependencyObject.Equals(this)))
                {
                    if (IsFocused == true)
                    {
                        // If the site has no waves for this slot and mode, no drag starts.
                        CWaves waves = Test.GetSiteWaves(Study, TestCtlRoot.Site, TestCtlRoot.DataIndex, AcquireModeSupported);
                        if (waves != null)
                        {
                            CDragDropWave dragDropWave = new CDragDropWave();
                            dragDropWave.src = this;
                            dragDropWave.Waves = waves;

                            DragDrop.DoDragDrop(dependencyObject, dragDropWave, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        private void CctlTestBaseButton_DragOver(object sender, DragEventArgs e)
        {
            // Effects start as None and Handled is always set, so a payload that fails any check
            // shows the no-drop cursor.
            e.Effects = DragDropEffects.None;
            if ((Study != null) && (Test != null) && (TestCtlRoot != null))
            {
                CDragDropWave dragDropWave = e.Data.GetData(typeof(CDragDropWave)) as CDragDropWave;
                // Accepts only a payload from a different button with the same
                // AcquireModeSupported, dropped on a button that is not read-only; Drop repeats
                // the same test.
                if ((dragDropWave != null) && (dragDropWave.src != null) && (dragDropWave.src != null) && (dragDropWave.src != this) && (dragDropWave.src.AcquireModeSupported == this.AcquireModeSupported) && (!this.IsReadOnly))
                {
                    e.Effects = DragDropEffects.Move;
                }
            }
            e.Handled = true;
        }
        private void CctlTestBaseButton_Drop(object sender, DragEventArgs e)
        {
            if ((Study != null) && (Test != null) && (TestCtlRoot != null))
            {
                CDragDropWave dragDropWave = e.Data.GetData(typeof(CDragDropWave)) as CDragDropWave;
                if ((dragDropWave != null) && (dragDropWave.src != null) && (dragDropWave.src != null) && (dragDropWave.src != this) && (dragDropWave.src.AcquireModeSupported == this.AcquireModeSupported) && (!this.IsReadOnly))
                {
                    CSiteData siteData = Test.GetSiteData(Study, TestCtlRoot.Site, save: true);
                    if (siteData != null)
                    {
                        // dstWaves is read before SaveWaves overwrites the target slot, so the
                        // target's former waves (possibly null) can go to the source slot, making
                        // the drop an exchange rather than a plain move.
                        CWaves dstWaves = Test.GetSiteWaves(Study, TestCtlRoot.Site, TestCtlRoot.DataIndex, AcquireModeSupported);
                        siteData.SaveWaves(AcquireModeSupported, dragDropWave.Waves, TestCtlRoot.DataIndex);
                        dragDropWave.src.DragDropDeleteSrc(dstWaves);
                        e.Handled = true;
                        e.Effects = DragDropEffects.Move;
                        // Both the target and the source controls are updated, because the drop
                        // changed both slots.
                        if (TestCtlRoot.ParentCtlTest != null)
                        {
                            TestCtlRoot.ParentCtlTest.UpdatePressureControls(TestCtlRoot);
                            TestCtlRoot.ParentCtlTest.UpdatePressureControls(dragDropWave.src.TestCtlRoot);
                        }
                    }
                }
            }
        }
        #endregion

        #region Test Data
        /// <summary>
        /// Study, Test, Site and TestCtlRoot compare by reference, so assigning the same instance
        /// raises no PropertyChanged.
        /// </summary>
        public CStudy Study
        {
            get
            { return _Study; }
            set
            {
                if (_Study != value)
                {
                    _Study = value;
                    OnPropertyChanged("Study");
                }
            }
        }
        private CStudy _Study = null;

        public CTest Test
        {
            get { return _Test; }
            set
            {
                if (_Test != value)
                {
                    _Test = value;
                    OnPropertyChanged("Test");
                }
            }
        }
        private CTest _Test = null;

        public CSite Site
        {
            get { return _Site; }
            set
            {
                if (_Site != value)
                {
                    _Site = value;
                    OnPropertyChanged("Site");
                }
            }
        }
        private CSite _Site = null;
        #endregion

        #region Properties
        public CTestCtlRoot TestCtlRoot
        {
            get { return (_TestCtlRoot); }
            set
            {
                if (_TestCtlRoot != value)
                {
                    _TestCtlRoot = value;
                    OnPropertyChanged("TestCtlRoot");
                }
            }
        }
        private CTestCtlRoot _TestCtlRoot = null;

        public bool IsReadOnly
        {
            get { return (_IsReadOnly); }
            set
            {
                if (_IsReadOnly != value)
                {
                    _IsReadOnly = value;
                    OnPropertyChanged("IsReadOnly");
                }
            }
        }
        private bool _IsReadOnly;

        /// <summary>
        /// Bound into the Visibility multi-binding, so a change here re-runs the visibility
        /// converter.
        /// </summary>
        public bool HasData
        {
            get { return (_HasData); }
            set
            {
                if (_HasData != value)
                {
                    _HasData = value;
                    OnPropertyChanged("HasData");
                }
            }
        }
        private bool _HasData;

        /// <summary>
        /// The base returns none, which makes the visibility converter skip its acquire-mode check;
        /// derived buttons return the mode they show, and drag and drop pair only buttons that
        /// return equal values.
        /// </summary>
        public virtual eAcquireMode AcquireModeSupported
        {
            get { return (eAcquireMode.none); }
        }

        /// <summary>
        /// One static converter instance serves every button's Visibility binding.
        /// </summary>
        static CctlTestBaseButton_CConverterSiteVisibility ConverterSiteVisibility = new CctlTestBaseButton_CConverterSiteVisibility();
        #endregion

        #region ITestControls Interface
        /// <summary>
        /// The base uses only the background; the foreground is passed so overrides can use it.
        /// </summary>
        protected virtual void SetSelected(Brush background, Brush foreground)
        {
            this.Background = background;
        }

        public void SetSelectedDecoration()
        {
            SetSelected(Brushes.Yellow, Brushes.Red);
        }
        /// <summary>
        /// Uses the same colours as the ordinary selected decoration.
        /// </summary>
        public void SetSelectedDecorationBuddy()
        {
            SetSelected(Brushes.Yellow, Brushes.Red);
        }

        public virtual void ClearSelectedDecoration()
        {
            SetSelected(Brushes.White, Brushes.Black);
        }

        /// <summary>
        /// Called on the drag source after a drop: it writes the given waves, which are the drop
        /// target's former contents, into this button's slot, fetching site data with save: false
        /// where the target uses save: true.
        /// </summary>
        public void DragDropDeleteSrc(CWaves Waves)
        {
            if ((Study != null) && (Test != null) && (TestCtlRoot != null))
            {
                CSiteData siteData = Test.GetSiteData(Study, TestCtlRoot.Site, save: false);
                if (siteData != null)
                {
                    siteData.SaveWaves(AcquireModeSupported, Waves, TestCtlRoot.DataIndex);
                }
            }
        }
        #endregion

    }
}
