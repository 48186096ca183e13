/*
 * A splash window that first shows a SplashVM with a SplashView, then replaces it with the main
 * view model once startup work has run. The constructor schedules RenderCompleteSplash on the
 * dispatcher and does not run it directly. That method logs the power state and runs
 * CVerifyStartup.VerifyStartup, which fills its error and warning lists. Only if
 * App.InitVerifyTimeLock returns true does it initialize the controller and switch the DataContext
 * to the controller's PrimaryVM. Key presses go to that controller before normal window handling.
 * mainWindow2 only loads its own XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Windows.Threading;
using lorsadex.ViewModel;
using lorsadex.View;
using drabetia.share.wmi;                // CWin32_OperatingSystem
using drabetia.share.devstream;
using drabetia.share.winusb;
using drabetia.share.utils;               // CLogger.
using drabetia.share.win32;                // SystemPower.
using lorsadex.Controller;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using System.Runtime;

namespace lorsadex
{
    public partial class mainWindow : Window
    {
         SplashVM splashVM;

        private delegate void VoidDelegate();

        public mainWindow()
        {
            InitializeComponent();

            // Makes the resource keyed by the Window type the default Style for every Window, so
            // windows without an explicit style still get it.
            StyleProperty.OverrideMetadata(typeof(Window),
                                           new FrameworkPropertyMetadata
                                               {
                                                   DefaultValue = FindResource(typeof(Window))
                                               });

            splashVM = new SplashVM();
            splashVM.ActiveView = new SplashView();
            DataContext = splashVM;

            // ContextIdle sits below the render priority, so the splash is laid out and drawn
            // before the startup checks begin.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                new VoidDelegate(RenderCompleteSplash)); 

            // The working area leaves out the taskbar, so a maximized window stops short of it.
            int height = Forms.Screen.PrimaryScreen.WorkingArea.Height;
            int width = Forms.Screen.PrimaryScreen.WorkingArea.Width;
            MaxHeight = height;
            MaxWidth = width;
        }

        public PrimaryVM ViewModel
        {
            set
            {
                DataContext = value;
            }

            // Returns null during the splash phase, because the DataContext is then a SplashVM and
            // the as-cast fails.
            get
            {
                return DataContext as PrimaryVM;
            }
        }

        protected override void OnStateChanged(EventArgs e)
        {
            base.OnStateChanged(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The controller gets the key first. If it sets Handled, the base handling is skipped.
            // While the splash is showing, ViewModel is null and nothing is forwarded.
            this.ViewModel?.Controller?.OnPreviewKeyDown(e);

            if (!e.Handled)
            {
                base.OnPreviewKeyDown(e);
            }
        }

#pragma warning disable PC001
        private void RenderCompleteSplash()
        {
            // When this is Visible, the method does no checks and the splash stays as the
            // DataContext.
            if (this.splashVM.ActiveView.HideAppCount == Visibility.Visible)
                return;

            Stopwatch sw = new Stopwatch();
            sw.Start();

            // https://docs.microsoft.com/en-us/dotnet/framework/winforms/controls/how-to-monitor-system-power-events
            // https://devblogs.microsoft.com/oldnewthing/20211026-00/?p=105793
            CLogger.Log.Info("PowerLineStatus: {0}", System.Windows.SystemParameters.PowerLineStatus);
            SystemPower.GetSystemPowerStatus();

            // Basic Requirements not met
            CVerifyStartup.VerifyStartup();

            // If this returns false, the window keeps showing the splash. The calls below run in
            // order, so Init completes before the primary view model is created.
            if (App.InitVerifyTimeLock())
            {
                // Subsequent Constructors need config to be complete.
                App.Controller.Init();
                App.Controller.CreatePrimaryViewModel();
                App.Controller.SetActiveViewStudy();
                DataPhotoController.DeleteCameraRoll();

                // Basic Requirements met
                this.ViewModel = App.Controller.PrimaryVM;
                App.Controller.SetFirstTimeFocus();
            }
        }
#pragma warning restore PC001
    }

    public partial class mainWindow2 : Window
    {
        public mainWindow2()
        {
            InitializeComponent();
        }
    }
}
