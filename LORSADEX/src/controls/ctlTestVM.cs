/*
 * Contracts for a test control that adds site rows, manages focus, run/freeze, saving, deleting
 * and pressure updates, plus removal of dragged-away waves.
 */
using lorsadex.data.scope;
using lorsadex.data.study;
using lorsadex.scope;

namespace lorsadex.controls
{
  public interface ICtlTest
  {
      void AddSiteRows(CStudy Study, CTest Test);
      void ToggleRunFreeze();
      void SetFocus();
      void MoveFocusNext();
      void UpdateCtlWithFocus();
      void Save();
      void Delete();
      void UpdateControlsData();
      void UpdatePressureControls();
      void UpdatePressureControls(CTestCtlRoot TestCtlRoot);
      CTest? Test { get; }

  }
  public interface ITestControlsDragDrop
  {
    void DragDropDeleteSrc(lorsadex.data.scope.wave.CWaves? Waves);
  }
}
