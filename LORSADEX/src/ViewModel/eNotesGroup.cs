/*
 * Four note groups numbered 0 to 3, Patient first.
 */
namespace lorsadex.ViewModel
{
  public enum eNotesGroup
  {
    Patient = 0,
    History = 1,
    Summary = 2,
    Tests = 3,
  }
}
