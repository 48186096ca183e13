/*
 * Contracts for test views and their view models: decoration selection, refresh, supported acquire
 * mode, and the study, test, site and control root they expose.
 */
using lorsadex.data.study;
using lorsadex.data.scope.wave;

namespace lorsadex.controls
{
  public interface ITestControls
  {
    void SetSelectedDecoration();
    void SetSelectedDecorationBuddy();
    void ClearSelectedDecoration();

    eAcquireMode AcquireModeSupported { get; }

    void RefreshData();
  }

  public interface ITestControlsVM
  {
    CStudy? Study { get; }
    CTest? Test { get; }
    CSite? Site { get; }
    CTestCtlRoot? TestCtlRoot { get; }

    bool HasData { get; }
    void RefreshData();
  }
}
