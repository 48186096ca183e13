namespace lorsadex.scope
{
  /// <summary>
  /// NotDefined (0) is the default value. The UIR models are numbered 1 to 4 in sequence, and
  /// Sylaro sits apart at 0x8001 (32769).
  /// </summary>
  public enum eRemoteModel
  {
    NotDefined = 0,
    UIR1 = 1,
    UIR2,
    UIR3,
    UIR4,
    Sylaro = 0x8001,
    Unetixs,
  }
}
