/*
 * Starts the WPF application by initializing globals, creating one shared PrimaryController and
 * showing the main window, and shuts that controller down on exit. Static helpers let other code
 * bring the main window to the front, close it, or take a machine-wide named semaphore that limits
 * the program to one running copy.
 */
using System.Threading;
using System.Windows;

using lorsadex.Controller;
using drabetia.share.utils;

namespace lorsadex {
    public partial class App : Application {
        static private PrimaryController controller;
        static private Semaphore AppInstanceCount;

        static public PrimaryController Controller { get { return controller; } private set { controller = value; } }

        protected override void OnExit(ExitEventArgs e) {
            // The controller is shut down before the base exit handling runs. It is still null if
            // the application exits before ApplicationStart assigns it.
            if (Controller != null) {
                Controller.Shutdown();
            }
            base.OnExit(e);
        }//endOnExit

        private void ApplicationStart(object sender, StartupEventArgs e) {
            CGlobalsLORSADEX.Init();
            Controller = new PrimaryController();

            mainWindow window = new mainWindow();
            Application.Current.MainWindow = window;
            Application.Current.MainWindow.Show();
        }//endApplicationStart

        static public void MakeAppTopMost() {
            Window window = Application.Current.MainWindow;
            if (!window.IsVisible) {
                window.Show();
            }
            if (window.WindowState == WindowState.Minimized) {
                window.WindowState = WindowState.Normal;
            }
            Window activeWindow = window;
            if (!activeWindow.IsActive) {
                // Promote window to Foreground
                activeWindow.Activate();
                // Turning Topmost on and straight back off raises the window above other windows
                // without leaving it pinned on top.
                activeWindow.Topmost = true;
                activeWindow.Topmost = false;
                activeWindow.Focus();
            }
        }//endMakeTopMost

        static public void Close() {
            Application.Current.MainWindow?.Close();
        }//endClose

        static public bool WaitAppInstanceCount() {
            try {
                // The Global\ prefix makes the semaphore shared across every session on the
                // machine. An initial and maximum count of 1 allows only one holder at a time.
                if (AppInstanceCount == null) { AppInstanceCount = new Semaphore(1, 1, @"Global\LORSADEX.exe"); }
            } catch (System.Exception) {
               CLogger.Log.Fatal($"Multiple copies of the application running."); 
                return false;
            }
            // Waits up to one second. False means another holder kept the single count for that
            // whole time.
            return AppInstanceCount.WaitOne(1000);
        }

        static public bool InitVerifyTimeLock() {
            bool statusOk = true;

            return statusOk;
        }
    }//endClassApp

}//endNamespace
