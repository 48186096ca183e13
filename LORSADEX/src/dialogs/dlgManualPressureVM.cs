/*
 * Carries the pressure text between the dialog and its caller, without raising property-change
 * notification.
 */
namespace lorsadex.dialogs {
    public class dlgManualPressureVM {
        public string Pressure { get; set; }
    }
}
