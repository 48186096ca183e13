/*
 * Builds one shared set of WPF routed UI commands, each with the text a menu or button shows, a
 * name and, for most, one or more key gestures. The static constructor creates every command and
 * stores it in a static property whose setter is private, so nothing outside the class can replace
 * one. The runtime runs that constructor once, before any property is first read, so every
 * property already holds its command when asked. The commands hold no logic: a matching key press
 * or a bound control raises one, and whatever command binding is found along the routed path runs
 * it. Many gestures repeat across commands, so which command a key raises depends on which of them
 * is bound where the key is pressed.
 */
using System.Windows.Input;

namespace lorsadex.commands;

/// <summary>
/// Custom commands. 
/// </summary>
public static class cmdView
{
    /// <summary>
    /// Type initializer: each assignment below runs exactly once, on first use of the class, and is
    /// the only place any property here is set. Each command is a distinct object for the life of
    /// the process, so bindings that refer to the same property in different windows share the same
    /// instance.
    /// </summary>
    static cmdView()
    {
        // The three-argument constructor attaches no input gestures, so this command can only be
        // raised by a control bound to it or by code calling Execute.
        Connect = new RoutedUICommand
        (
          "Connect",
          "Connect",
          typeof(cmdView)
        );

        // The display string passed to KeyGesture is the text a menu shows beside the item;
        // without it the key converter builds the text from the key and its modifiers.
        Setup = new RoutedUICommand
        (
          "Setup",
          "Setup",
          typeof(cmdView),
          [new KeyGesture(Key.F1, ModifierKeys.Alt, "Alt+F1")]
        );

        // A key gesture matches only when the pressed modifiers equal its own exactly, so Alt+F2
        // here does not collide with the plain F2 used by StudyLoad, Notes and InsertFile.
        Service = new RoutedUICommand
        (
          "Service",
          "Service",
          typeof(cmdView),
          [new KeyGesture(Key.F2, ModifierKeys.Alt, "Alt+F2")]
        );

        // Alt+Enter: with Alt held, Enter stays distinct from plain Enter, which no command in
        // this class claims.
        Properties = new RoutedUICommand
        (
          "Properties",
          "Properties",
          typeof(cmdView),
          [new KeyGesture(Key.Enter, ModifierKeys.Alt, "Alt+Enter")]
        );

        // Plain F2 is also given to Notes and InsertFile; the command a press raises is the one
        // that has a binding on the focused element or one of its ancestors.
        StudyLoad = new RoutedUICommand
        (
          "Load",
          "Load",
          typeof(cmdView),
          [new KeyGesture(Key.F2, ModifierKeys.None, "F2")]
        );

        // The menu text is "New"; Text is only for display, and bindings match the command object,
        // not its text or name.
        StudyClone = new RoutedUICommand
        (
          "New",
          "New",
          typeof(cmdView),
          [new KeyGesture(Key.F3, ModifierKeys.None, "F3")]
        );

        // No display string is passed, so the gesture text falls back to what the key converter
        // produces for F4. F4 is also on Filter and PreviewStudy.
        StudyPrint = new RoutedUICommand
        (
          "Print",
          "Print",
          typeof(cmdView),
          [new KeyGesture(Key.F4)]
        );

        // F5 is shared with Refresh, ScrollUpCurrent, CompareStudy and the two Doppler quick
        // commands.
        StudyDelete = new RoutedUICommand
        (
          "Delete",
          "Delete",
          typeof(cmdView),
          [new KeyGesture(Key.F5, ModifierKeys.None, "F5")]
        );

        // Text may contain spaces for display, while the name given second is a plain identifier.
        RebuildIndex = new RoutedUICommand
        (
          "Rebuild Index",
          "RebuildIndex",
          typeof(cmdView),
          [new KeyGesture(Key.F6, ModifierKeys.None, "F6")]
        );

        // F9 and F10 here recur on ScrollUpCompare/ScrollDnCompare and RunFreeze/SaveEdit.
        Export = new RoutedUICommand
        (
          "Export",
          "Export",
          typeof(cmdView),
          [new KeyGesture(Key.F9, ModifierKeys.None, "F9")]
        );

        Import = new RoutedUICommand
        (
          "Import",
          "Import",
          typeof(cmdView),
          [new KeyGesture(Key.F10, ModifierKeys.None, "F10")]
        );

         // The name differs from the property name; this has no effect on routing because a
         // command binding holds a reference to this instance.
         SendToVIKI = new RoutedUICommand
        (
          "Send To VIKI",
          "Send",
          typeof(cmdView),
          [new KeyGesture(Key.F11, ModifierKeys.None, "F11")]
        );

        // Filter takes F4 like StudyPrint; where both are bound in the same route, the first
        // binding found wins the key.
        Filter = new RoutedUICommand
        (
          "Filter",
          "Filter",
          typeof(cmdView),
          [new KeyGesture(Key.F4, ModifierKeys.None, "F4")]
        );

        // The underscore in the text marks the following letter as the access key when the text is
        // used as a menu header, so "_Refresh" shows "Refresh" with R underlined.
        Refresh = new RoutedUICommand
        (
         "_Refresh",
         "Refresh",
         typeof(cmdView),
         [new KeyGesture(Key.F5, ModifierKeys.None, "F5")]
       );

        // Ctrl+P is also on Print, so a report window and the main window can each bind their own
        // print command to the same key.
        rptPrint = new RoutedUICommand
        (
         "_Print",
         "rptPrint",
         typeof(cmdView),
         [new KeyGesture(Key.P, ModifierKeys.Control, "Ctrl+P")]
       );

        // Ctrl+D is shared with DICOM in the same way as Ctrl+P above.
        rptDICOM = new RoutedUICommand
        (
         "_DICOM",
         "rptDICOM",
         typeof(cmdView),
         [new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl+D")]
       );

        // The underscore sits before "m", making M the access key; Ctrl+M is the key gesture,
        // which is separate from the access key.
        rptEmail = new RoutedUICommand
        (
         "E_mail",
         "rptEmail",
         typeof(cmdView),
         [new KeyGesture(Key.M, ModifierKeys.Control, "Ctrl+M")]
       );

        rptExport = new RoutedUICommand
        (
         "_Export",
         "rptExport",
         typeof(cmdView),
         [new KeyGesture(Key.E, ModifierKeys.Control, "Ctrl+E")]
       );

        // Key.Add is the numeric-keypad plus; unlike SizeUp there is no Ctrl+OemPlus entry here,
        // so Ctrl with the main-row plus key does not raise this command.
        rptIncreaseZoom = new RoutedUICommand
        (
         "Increase Zoom",
         "rptIncreaseZoom",
         typeof(cmdView),
         [new KeyGesture(Key.Add, ModifierKeys.Control, "Ctrl++")]
       );

        // Key.Subtract is the keypad minus, mirroring the keypad-only gesture on rptIncreaseZoom.
        rptDecreaseZoom = new RoutedUICommand
        (
         "Decrease Zoom",
         "rptDecreaseZoom",
         typeof(cmdView),
         [new KeyGesture(Key.Subtract, ModifierKeys.Control, "Ctrl+-")]
       );

        // Key.D2 is the top-row digit 2, not the keypad; digit and letter keys in this class are
        // only ever paired with Ctrl or Alt.
        rptFitToWidth = new RoutedUICommand
        (
         "Page Width",
         "rptFitToWidth",
         typeof(cmdView),
         [new KeyGesture(Key.D2, ModifierKeys.Control, "Ctrl+2")]
       );

        // Ctrl+3 for height follows Ctrl+2 for width and precedes Ctrl+4 for thumbnails.
        rptFitToHeight = new RoutedUICommand
        (
         "Page Height",
         "rptFitToHeight",
         typeof(cmdView),
         [new KeyGesture(Key.D3, ModifierKeys.Control, "Ctrl+3")]
       );

        rptViewThumbnails = new RoutedUICommand
        (
         "Thumbnails",
         "rptViewThumbnails",
         typeof(cmdView),
         [new KeyGesture(Key.D4, ModifierKeys.Control, "Ctrl+4")]
       );

        // Two gestures are listed because matching requires the exact modifier set: the first
        // catches Home alone, the second Ctrl+Home. A menu shows the text of the first key
        // gesture, so only "Home" appears there.
        rptFirstPage = new RoutedUICommand
        (
         "First Page",
         "rptFirstPage",
         typeof(cmdView),
         [
           new KeyGesture(Key.Home, ModifierKeys.None, "Home"),
           new KeyGesture(Key.Home, ModifierKeys.Control, "")
         ]
       );

        // Same two-gesture pattern as rptFirstPage, with PageUp plain and with Ctrl.
        rptPreviousPage = new RoutedUICommand
        (
         "Previous Page",
         "rptPreviousPage",
         typeof(cmdView),
         [
           new KeyGesture(Key.PageUp, ModifierKeys.None, "PgUp"),
           new KeyGesture(Key.PageUp, ModifierKeys.Control, "")
         ]
       );

        // PageDown plain and with Ctrl, as in rptPreviousPage.
        rptNextPage = new RoutedUICommand
        (
         "Next Page",
         "rptNextPage",
         typeof(cmdView),
         [
           new KeyGesture(Key.PageDown, ModifierKeys.None, "PgDn"),
           new KeyGesture(Key.PageDown, ModifierKeys.Control, "")
         ]
       );

        // End plain and with Ctrl, completing the four page-navigation commands.
        rptLastPage = new RoutedUICommand
        (
         "Last Page",
         "rptLastPage",
         typeof(cmdView),
         [
           new KeyGesture(Key.End, ModifierKeys.None, "End"),
           new KeyGesture(Key.End, ModifierKeys.Control, "")
         ]
       );

        // Plain PageUp is also a gesture of rptPreviousPage, and Ctrl+PageUp (used by
        // rptPrintToUp) is that command's second gesture, so these commands only receive the key
        // where they are bound instead of the page commands.
        rptPrintFromUp = new RoutedUICommand
        (
         "rptPrintFromUp",
         "rptPrintFromUp",
         typeof(cmdView),
         [
           new KeyGesture(Key.PageUp, ModifierKeys.None, "PgUp")
         ]
       );

        // Plain PageDown, overlapping rptNextPage in the same way rptPrintFromUp overlaps
        // rptPreviousPage.
        rptPrintFromDn = new RoutedUICommand
        (
         "rptPrintFromDn",
         "rptPrintFromDn",
         typeof(cmdView),
         [
           new KeyGesture(Key.PageDown, ModifierKeys.None, "PgDn")
         ]
       );

        // Ctrl+PageUp here is the same gesture as the second one on rptPreviousPage.
        rptPrintToUp = new RoutedUICommand
        (
         "rptPrintToUp",
         "rptPrintToUp",
         typeof(cmdView),
         [
           new KeyGesture(Key.PageUp, ModifierKeys.Control, "Ctrl+PgUp")
         ]
       );

        // Ctrl+PageDown here is the same gesture as the second one on rptNextPage.
        rptPrintToDn = new RoutedUICommand
        (
         "rptPrintToDn",
         "rptPrintToDn",
         typeof(cmdView),
         [
           new KeyGesture(Key.PageDown, ModifierKeys.Control, "Ctrl+PgDn")
         ]
       );

        // Three gestures cover the keypad plus, the main-row plus key alone, and that key with
        // Shift. Since modifiers must match exactly, the Shift variant needs its own entry. Only
        // the first carries a display string.
        rptCopyCountUp = new RoutedUICommand
        (
         "rptCopyCountUp",
         "rptCopyCountUp",
         typeof(cmdView),
         [
           new KeyGesture(Key.Add, ModifierKeys.None, "+"),
           new KeyGesture(Key.OemPlus),
           new KeyGesture(Key.OemPlus, ModifierKeys.Shift)
         ]
       );

        // Mirrors rptCopyCountUp with the keypad minus and the main-row minus key, with and
        // without Shift.
        rptCopyCountDn = new RoutedUICommand
      (
         "rptCopyCountUp",
         "rptCopyCountUp",
         typeof(cmdView),
         [
           new KeyGesture(Key.Subtract, ModifierKeys.None, "-"),
           new KeyGesture(Key.OemMinus),
           new KeyGesture(Key.OemMinus, ModifierKeys.Shift)
         ]
       );

        // Main-window print; shares Ctrl+P with rptPrint.
        Print = new RoutedUICommand
        (
         "Print",
         "Print",
         typeof(cmdView),
         [new KeyGesture(Key.P, ModifierKeys.Control, "Ctrl+P")]
       );

        // Shares Ctrl+D with rptDICOM.
        DICOM = new RoutedUICommand
       (
         "DICOM",
         "DICOM",
         typeof(cmdView),
         [new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl+D")]
       );

        // "E_xit" makes X the access key; Alt+F4 has no display string, so the converter builds
        // the shown text.
        Exit = new RoutedUICommand
        (
         "E_xit",
         "Exit",
         typeof(cmdView),
         [new KeyGesture(Key.F4, ModifierKeys.Alt)]
        );

        // Home, PgUp, PgDn and End each take only the plain key, unlike the report page commands,
        // which also accept Ctrl.
        Home = new RoutedUICommand
       (
         "Home",
         "Home",
         typeof(cmdView),
         [new KeyGesture(Key.Home)]
       );

        // Plain PageUp is also on rptPreviousPage, rptPrintFromUp and PositionUp.
        PgUp = new RoutedUICommand
        (
         "PgUp",
         "PgUp",
         typeof(cmdView),
         [new KeyGesture(Key.PageUp)]
       );

        // Plain PageDown is also on rptNextPage, rptPrintFromDn and PositionDn.
        PgDn = new RoutedUICommand
        (
         "PgDn",
         "PgDn",
         typeof(cmdView),
         [new KeyGesture(Key.PageDown)]
       );

       End = new RoutedUICommand
      (
         "End",
         "End",
         typeof(cmdView),
         [new KeyGesture(Key.End)]
      );

        // Escape is also Navigator's gesture; whichever is bound in the active route receives it.
        Cancel = new RoutedUICommand
        (
         "Cancel",
         "Cancel",
         typeof(cmdView),
         [new KeyGesture(Key.Escape)]
        );

        // Del is shared with DeleteFile.
        DeleteWave = new RoutedUICommand
        (
         "Delete",
         "DeleteWave",
         typeof(cmdView),
         [new KeyGesture(Key.Delete, ModifierKeys.None, "Del")]
       );

        // Esc with an explicit display string, the same key as Cancel.
        Navigator = new RoutedUICommand
        (
         "Exit",
         "Exit",
         typeof(cmdView),
         [new KeyGesture(Key.Escape, ModifierKeys.None, "Esc")]
        );

        // No gesture; "_About" gives A as access key when shown in a menu.
        About = new RoutedUICommand
        (
         "_About",
         "About",
         typeof(cmdView)
        );

        // Reachable only through a bound control or code, since no gesture is attached.
        CustomSequence = new RoutedUICommand
        (
         "Custom Sequence",
         "CustomSequence",
         typeof(cmdView)
       );

        // Plain F2, the same key as StudyLoad and InsertFile.
        Notes = new RoutedUICommand
        (
         "Notes",
         "Notes",
         typeof(cmdView),
         [new KeyGesture(Key.F2, ModifierKeys.None, "F2")]
       );

        // F5 to F12 are spread over eight scroll and page commands: F5/F6 scroll and F7/F8 page
        // the current pane, F9/F10 scroll and F11/F12 page the compare pane, up before down in
        // each pair.
        PgUpCurrent = new RoutedUICommand
        (
         "PgUp Current",
         "PgUpCurrent",
         typeof(cmdView),
         [new KeyGesture(Key.F7, ModifierKeys.None)]
       );

        PgDnCurrent = new RoutedUICommand
        (
         "PgDn Current",
         "PgDnCurrent",
         typeof(cmdView),
         [new KeyGesture(Key.F8, ModifierKeys.None)]
       );

        PgUpCompare = new RoutedUICommand
        (
         "PgUp Compare",
         "PgUpCompare",
         typeof(cmdView),
         [new KeyGesture(Key.F11, ModifierKeys.None)]
       );

        PgDnCompare = new RoutedUICommand
       (
         "PgDn Compare",
         "PgDnCompare",
         typeof(cmdView),
         [new KeyGesture(Key.F12, ModifierKeys.None)]
       );

        // No display strings are given for these function keys, so the converter supplies "F5" and
        // so on.
        ScrollUpCurrent = new RoutedUICommand
      (
         "ScrollUp Current",
         "ScrollUpCurrent",
         typeof(cmdView),
         [new KeyGesture(Key.F5, ModifierKeys.None)]
      );

        ScrollDnCurrent = new RoutedUICommand
       (
         "ScrollDn Current",
         "ScrollDnCurrent",
         typeof(cmdView),
         [new KeyGesture(Key.F6, ModifierKeys.None)]
       );

        ScrollUpCompare = new RoutedUICommand
        (
         "ScrollUp Compare",
         "ScrollUpCompare",
         typeof(cmdView),
         [new KeyGesture(Key.F9, ModifierKeys.None)]
       );

        ScrollDnCompare = new RoutedUICommand
        (
         "ScrollDn Compare",
         "ScrollDnCompare",
         typeof(cmdView),
         [new KeyGesture(Key.F10, ModifierKeys.None)]
       );

        // InsertFile, SaveFile, PreviewStudy, CompareStudy and SignStudy take F2 through F6 in
        // order, overlapping the navigator's function keys.
        InsertFile = new RoutedUICommand
        (
         "Insert File",
         "InsertFile",
         typeof(cmdView),
         [new KeyGesture(Key.F2, ModifierKeys.None, "F2")]
       );

        SaveFile = new RoutedUICommand
        (
         "Save File",
         "SaveFile",
         typeof(cmdView),
         [new KeyGesture(Key.F3, ModifierKeys.None, "F3")]
       );

        PreviewStudy = new RoutedUICommand
        (
         "Preview Study",
         "PreviewStudy",
         typeof(cmdView),
         [new KeyGesture(Key.F4, ModifierKeys.None, "F4")]
       );

        CompareStudy = new RoutedUICommand
        (
         "Compare Study",
         "CompareStudy",
         typeof(cmdView),
         [new KeyGesture(Key.F5, ModifierKeys.None, "F5")]
       );

        SignStudy = new RoutedUICommand
        (
         "Sign Study",
         "SignStudy",
         typeof(cmdView),
         [new KeyGesture(Key.F6, ModifierKeys.None, "F6")]
       );

        // Del, the same as DeleteWave.
        DeleteFile = new RoutedUICommand
       (
         "Delete File",
         "DeleteFile",
         typeof(cmdView),
         [new KeyGesture(Key.Delete, ModifierKeys.None, "Del")]
       );

        // Created without gestures; it can only be raised by code or a bound source.
        Timer = new RoutedUICommand
        (
         "",
         "Timer",
         typeof(cmdView)
       );

        // F12 is shared with PgDnCompare and Deflate.
        UnlockMWL = new RoutedUICommand
        (
          "UnlockMWL",
          "UnlockMWL",
          typeof(cmdView),
          [new KeyGesture(Key.F12, ModifierKeys.None, "F12")]
       );

        // ToggleWave takes F3, then Modality, RunFreeze, SaveEdit, Inflate and Deflate run F8
        // through F12 in order.
        ToggleWave = new RoutedUICommand
        (
          "Single/Dual Wave",
          "ToggleWave",
          typeof(cmdView),
          [new KeyGesture(Key.F3, ModifierKeys.None, "F3")]
       );

        Modality = new RoutedUICommand
        (
          "Modality",
          "Modality",
          typeof(cmdView),
          [new KeyGesture(Key.F8, ModifierKeys.None, "F8")]
       );

        RunFreeze = new RoutedUICommand
        (
          "Run/Freeze",
          "RunFreeze",
          typeof(cmdView),
          [new KeyGesture(Key.F9, ModifierKeys.None, "F9")]
       );

        SaveEdit = new RoutedUICommand
        (
          "Save/Edit",
          "SaveEdit",
          typeof(cmdView),
          [new KeyGesture(Key.F10, ModifierKeys.None, "F10")]
       );

        Inflate = new RoutedUICommand
        (
          "Inflate",
          "Inflate",
          typeof(cmdView),
          [new KeyGesture(Key.F11, ModifierKeys.None, "F11")]
       );

        Deflate = new RoutedUICommand
        (
          "Deflate",
          "Deflate",
          typeof(cmdView),
          [new KeyGesture(Key.F12, ModifierKeys.None, "F12")]
       );

        // PositionUp and PositionDn reuse plain PageUp and PageDown, the same keys as PgUp and
        // PgDn.
        PositionUp = new RoutedUICommand
        (
          "Position Up",
          "PositionUp",
          typeof(cmdView),
          [new KeyGesture(Key.PageUp)]
       );

        PositionDn = new RoutedUICommand
        (
          "Position Dn",
          "PositionDn",
          typeof(cmdView),
          [new KeyGesture(Key.PageDown)]
       );

        // Alt is needed because a letter key on its own is never used as a gesture in this class.
        SizeAuto = new RoutedUICommand
        (
          "Auto",
          "SizeAuto",
          typeof(cmdView),
          [new KeyGesture(Key.A, ModifierKeys.Alt, "Alt+A")]
       );

        // Ctrl with either the keypad plus or the main-row plus key; Ctrl+Add is also
        // rptIncreaseZoom's gesture.
        SizeUp = new RoutedUICommand
        (
          "Up",
          "SizeUp",
          typeof(cmdView),
          [new KeyGesture(Key.Add, ModifierKeys.Control, "Ctrl +"),
           new KeyGesture(Key.OemPlus, ModifierKeys.Control)]
       );

        // Ctrl with either minus key; Ctrl+Subtract is also rptDecreaseZoom's gesture.
        SizeDn = new RoutedUICommand
        (
          "Dn",
          "SizeDn",
          typeof(cmdView),
          [new KeyGesture(Key.Subtract, ModifierKeys.Control, "Ctrl -"),
           new KeyGesture(Key.OemMinus, ModifierKeys.Control)]
       );

        // Same three gestures as rptCopyCountUp: keypad plus, main-row plus, and Shift with the
        // main-row plus key.
        VolUp = new RoutedUICommand
        (
          "Up",
          "VolUp",
          typeof(cmdView),
          [new KeyGesture(Key.Add, ModifierKeys.None, "+"),
           new KeyGesture(Key.OemPlus),
           new KeyGesture(Key.OemPlus, ModifierKeys.Shift)]
        );

        // Same three gestures as rptCopyCountDn.
        VolDn = new RoutedUICommand
        (
          "Dn",
          "VolDn",
          typeof(cmdView),
          [new KeyGesture(Key.Subtract, ModifierKeys.None, "-"),
           new KeyGesture(Key.OemMinus),
           new KeyGesture(Key.OemMinus, ModifierKeys.Shift)]
       );

        // VolMute, Spectral and Invert have no gestures and are raised only through bound controls
        // or code.
        VolMute = new RoutedUICommand
        (
          "Mute",
          "Mute",
          typeof(cmdView)
       );

        Spectral = new RoutedUICommand
        (
          "Spectral",
          "Spectral",
          typeof(cmdView)
       );

        Invert = new RoutedUICommand
        (
          "Invert",
          "Invert",
          typeof(cmdView)
       );

        // WPF treats only the underscore as an access-key marker, so the ampersand in this text is
        // shown as a literal character.
        Patient = new RoutedUICommand
        (
          "_Patient & Study",
          "Patient",
          typeof(cmdView)
       );

        History = new RoutedUICommand
        (
          "_History",
          "History",
          typeof(cmdView)
       );

        // Same name as Patient, but a separate object, so a binding for one never handles the
        // other. F3 is also on quick_History.
        quick_Patient = new RoutedUICommand
        (
          "Patient",
          "Patient",
          typeof(cmdView),
          [new KeyGesture(Key.F3, ModifierKeys.None, "F3")]
       );

        quick_History = new RoutedUICommand
        (
          "History",
          "History",
          typeof(cmdView),
          [new KeyGesture(Key.F3, ModifierKeys.None, "F3")]
       );

        // The l-prefixed quick commands take F5 to F8, and the u-prefixed ones below reuse the
        // same four keys in the same order.
        quick_lDoppler = new RoutedUICommand
        (
          "Doppler",
          "lDoppler",
          typeof(cmdView),
          [new KeyGesture(Key.F5, ModifierKeys.None, "F5")]
       );

        quick_lPVR = new RoutedUICommand
        (
          "PVR",
          "lPVR",
          typeof(cmdView),
          [new KeyGesture(Key.F6, ModifierKeys.None, "F6")]
       );

        quick_lSegPressures = new RoutedUICommand
        (
          "Pressures",
          "lSegPressures",
          typeof(cmdView),
          [new KeyGesture(Key.F7, ModifierKeys.None, "F7")]
       );

        quick_lABI = new RoutedUICommand
        (
          "ABI",
          "lABI",
          typeof(cmdView),
          [new KeyGesture(Key.F8, ModifierKeys.None, "F8")]
       );

        // Same key as quick_lDoppler; the two are told apart only by which one has a binding in
        // scope.
        quick_uDoppler = new RoutedUICommand
        (
          "Doppler",
          "uDoppler",
          typeof(cmdView),
          [new KeyGesture(Key.F5, ModifierKeys.None, "F5")]
       );

        quick_uPVR = new RoutedUICommand
        (
          "PVR",
          "uPVR",
          typeof(cmdView),
          [new KeyGesture(Key.F6, ModifierKeys.None, "F6")]
       );

        quick_uSegPressures = new RoutedUICommand
        (
          "Pressures",
          "uSegPressures",
          typeof(cmdView),
          [new KeyGesture(Key.F7, ModifierKeys.None, "F7")]
       );

        quick_uWBI = new RoutedUICommand
        (
          "WBI",
          "uWBI",
          typeof(cmdView),
          [new KeyGesture(Key.F8, ModifierKeys.None, "F8")]
       );

        // The l-prefixed menu commands have no gestures; their access keys A, L, D, V, S, E, R, G,
        // Y and N are all different, so each is reachable by its own letter within one menu.
        lABI = new RoutedUICommand
        (
          "_ABI",
          "lABI",
          typeof(cmdView)
       );

        lPulses = new RoutedUICommand
        (
          "Pu_lses",
          "lPulses",
          typeof(cmdView)
       );

        lDoppler = new RoutedUICommand
        (
          "_Doppler",
          "lDoppler",
          typeof(cmdView)
       );

        lPVR = new RoutedUICommand
        (
          "P_VR",
          "lPVR",
          typeof(cmdView)
       );

        lSegPressures = new RoutedUICommand
        (
          "_Segmental Pressures",
          "lSegPressures",
          typeof(cmdView)
       );

        lExercise = new RoutedUICommand
        (
          "_Exercise",
          "lExercise",
          typeof(cmdView)
       );

        lReactiveHyperemia = new RoutedUICommand
        (
          "_Reactive Hyperemia",
          "lReactiveHyperemia",
          typeof(cmdView)
       );

        lDigits = new RoutedUICommand
        (
          "Di_gits",
          "lDigits",
          typeof(cmdView)
       );

        lRaynauds = new RoutedUICommand
        (
          "Ra_ynauds",
          "lRaynauds",
          typeof(cmdView)
       );

        lPenile = new RoutedUICommand
        (
           "Pe_nile",
           "lPenile",
           typeof(cmdView)
        );

        // The u-prefixed set uses W, L, D, V, S, E, R, G, Y, A, T and O, again with no letter
        // repeated within the set.
        uWBI = new RoutedUICommand
        (
           "_WBI",
           "uWBI",
           typeof(cmdView)
        );

        uPulses = new RoutedUICommand
        (
           "Pu_lses",
           "uPulses",
           typeof(cmdView)
        );

        uDoppler = new RoutedUICommand
        (
           "_Doppler",
           "uDoppler",
           typeof(cmdView)
        );

        uPVR = new RoutedUICommand
        (
           "P_VR",
           "uPVR",
           typeof(cmdView)
        );

        uSegPressures = new RoutedUICommand
        (
           "_Segmental Pressures",
           "uSegPressures",
           typeof(cmdView)
        );

        uExercise = new RoutedUICommand
        (
           "_Exercise",
           "uExercise",
           typeof(cmdView)
        );

        uReactiveHyperemia = new RoutedUICommand
        (
           "_Reactive Hyperemia",
           "uReactiveHyperemia",
           typeof(cmdView)
        );

        uDigits = new RoutedUICommand
        (
           "Di_gits",
           "uDigits",
           typeof(cmdView)
        );

        uRaynauds = new RoutedUICommand
        (
           "Ra_ynauds",
           "uRaynauds",
           typeof(cmdView)
        );

        // A is free here because the u set's first command takes W rather than A.
        uPalmarArch = new RoutedUICommand
        (
           "Palmar _Arch",
           "uPalmarArch",
           typeof(cmdView)
        );

        uSteal = new RoutedUICommand
        (
           "S_teal",
           "uSteal",
           typeof(cmdView)
        );

        uThoracicOutletSyndrome = new RoutedUICommand
        (
           "Thoracic _Outlet Syndrome",
           "uThoracicOutletSyndrome",
           typeof(cmdView)
        );

        // The v-prefixed set uses M, L, A and R as access keys.
        vLimbMeasure = new RoutedUICommand
        (
           "Limb _Measurement",
           "vLimbMeasurement",
           typeof(cmdView)
        );

        vDopplerLegs = new RoutedUICommand
        (
           "Doppler _Legs",
           "_vDopplerLegs",
           typeof(cmdView)
        );

        vDopplerArms = new RoutedUICommand
        (
           "Doppler _Arms",
           "_vDopplerArms",
           typeof(cmdView)
        );

        vReflux = new RoutedUICommand
        (
           "_Reflux",
           "vReflux",
           typeof(cmdView)
        );
    }

    //
    // cmdNavigator related commands.
    //
    public static RoutedUICommand Connect
    {
        get;
        // The private setter together with the static constructor means each property is set once
        // and then only read.
        private set;
    }

    public static RoutedUICommand Setup
    {
        get;
        private set;
    }

    public static RoutedUICommand Service
    {
        get;
        private set;
    }

    public static RoutedUICommand Properties
    {
        get;
        private set;
    }

    public static RoutedUICommand StudyLoad
    {
        get;
        private set;
    }

    public static RoutedUICommand StudyClone
    {
        get;
        private set;
    }

    public static RoutedUICommand StudyPrint
    {
        get;
        private set;
    }

    public static RoutedUICommand StudyDelete
    {
        get;
        private set;
    }

    public static RoutedUICommand RebuildIndex
    {
        get;
        private set;
    }

    public static RoutedUICommand Export
    {
        get;
        private set;
    }

    public static RoutedUICommand Import
    {
        get;
        private set;
    }

    public static RoutedUICommand SendToVIKI
    {
        get;
        private set;
    }

    public static RoutedUICommand Filter
    {
        get;
        private set;
    }

    public static RoutedUICommand Refresh
    {
        get;
        private set;
    }

    //
    // report window related commands
    //
    public static RoutedUICommand rptPrint
    {
        get;
        private set;
    }

    public static RoutedUICommand rptDICOM
    {
        get;
        private set;
    }

    public static RoutedUICommand rptEmail
    {
        get;
        private set;
    }

    public static RoutedUICommand rptExport
    {
        get;
        private set;
    }

    public static RoutedUICommand rptIncreaseZoom
    {
        get;
        private set;
    }

    public static RoutedUICommand rptDecreaseZoom
    {
        get;
        private set;
    }

    public static RoutedUICommand rptFitToWidth
    {
        get;
        private set;
    }

    public static RoutedUICommand rptFitToHeight
    {
        get;
        private set;
    }

    public static RoutedUICommand rptViewThumbnails
    {
        get;
        private set;
    }

    public static RoutedUICommand rptFirstPage
    {
        get;
        private set;
    }

    public static RoutedUICommand rptPreviousPage
    {
        get;
        private set;
    }

    public static RoutedUICommand rptNextPage
    {
        get;
        private set;
    }

    public static RoutedUICommand rptLastPage
    {
        get;
        private set;
    }

    public static RoutedUICommand rptPrintFromUp
    {
        get;
        private set;
    }

    public static RoutedUICommand rptPrintFromDn
    {
        get;
        private set;
    }

    public static RoutedUICommand rptPrintToUp
    {
        get;
        private set;
    }

    public static RoutedUICommand rptPrintToDn
    {
        get;
        private set;
    }

    public static RoutedUICommand rptCopyCountUp
    {
        get;
        private set;
    }

    public static RoutedUICommand rptCopyCountDn
    {
        get;
        private set;
    }

    //
    // main window related commands
    //
    public static RoutedUICommand Print
    {
        get;
        private set;
    }

    public static RoutedUICommand DICOM
    {
        get;
        private set;
    }

    public static RoutedUICommand Home
    {
        get;
        private set;
    }

    public static RoutedUICommand PgUp
    {
        get;
        private set;
    }

    public static RoutedUICommand PgDn
    {
        get;
        private set;
    }

    public static RoutedUICommand End
    {
        get;
        private set;
    }

    public static RoutedUICommand Exit
    {
        get;
        private set;
    }

    public static RoutedUICommand Cancel
    {
        get;
        private set;
    }

    public static RoutedUICommand DeleteWave
    {
        get;
        private set;
    }

    //
    // Auxiliary windows.
    //
    public static RoutedUICommand Navigator
    {
        get;
        private set;
    }

    public static RoutedUICommand About
    {
        get;
        private set;
    }

    public static RoutedUICommand CustomSequence
    {
        get;
        private set;
    }

    public static RoutedUICommand Notes
    {
        get;
        private set;
    }

    public static RoutedUICommand PgUpCurrent
    {
        get;
        private set;
    }

    public static RoutedUICommand PgDnCurrent
    {
        get;
        private set;
    }

    public static RoutedUICommand PgUpCompare
    {
        get;
        private set;
    }

    public static RoutedUICommand PgDnCompare
    {
        get;
        private set;
    }

    public static RoutedUICommand ScrollUpCurrent
    {
        get;
        private set;
    }

    public static RoutedUICommand ScrollDnCurrent
    {
        get;
        private set;
    }

    public static RoutedUICommand ScrollUpCompare
    {
        get;
        private set;
    }

    public static RoutedUICommand ScrollDnCompare
    {
        get;
        private set;
    }

    public static RoutedUICommand PreviewStudy
    {
        get;
        private set;
    }

    public static RoutedUICommand CompareStudy
    {
        get;
        private set;
    }

    public static RoutedUICommand SignStudy
    {
        get;
        private set;
    }

    public static RoutedUICommand InsertFile
    {
        get;
        private set;
    }

    public static RoutedUICommand SaveFile
    {
        get;
        private set;
    }

    public static RoutedUICommand DeleteFile
    {
        get;
        private set;
    }

    /// <summary>
    /// Returns the command created without gestures in the static constructor.
    /// </summary>
    public static RoutedUICommand Timer
    {
        get;
        private set;
    }

    public static RoutedUICommand UnlockMWL
    {
        get;
        private set;
    }

    //
    // Item menu related commands.
    //
    public static RoutedUICommand ToggleWave
    {
        get;
        private set;
    }

    public static RoutedUICommand Modality
    {
        get;
        private set;
    }

    public static RoutedUICommand RunFreeze
    {
        get;
        private set;
    }

    public static RoutedUICommand SaveEdit
    {
        get;
        private set;
    }

    public static RoutedUICommand Inflate
    {
        get;
        private set;
    }

    public static RoutedUICommand Deflate
    {
        get;
        private set;
    }

    public static RoutedUICommand PositionUp
    {
        get;
        private set;
    }

    public static RoutedUICommand PositionDn
    {
        get;
        private set;
    }

    public static RoutedUICommand SizeAuto
    {
        get;
        private set;
    }

    public static RoutedUICommand SizeUp
    {
        get;
        private set;
    }

    public static RoutedUICommand SizeDn
    {
        get;
        private set;
    }

    public static RoutedUICommand VolUp
    {
        get;
        private set;
    }

    public static RoutedUICommand VolDn
    {
        get;
        private set;
    }

    public static RoutedUICommand VolMute
    {
        get;
        private set;
    }

    public static RoutedUICommand Spectral
    {
        get;
        private set;
    }

    public static RoutedUICommand Invert
    {
        get;
        private set;
    }

    //
    // Menu button related commands
    //
    public static RoutedUICommand quick_Patient
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_History
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_lDoppler
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_lPVR
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_lSegPressures
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_lABI
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_uDoppler
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_uPVR
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_uSegPressures
    {
        get;
        private set;
    }

    public static RoutedUICommand quick_uWBI
    {
        get;
        private set;
    }

    /// <summary>
    /// Patient and quick_Patient share the name "Patient" but are separate instances.
    /// </summary>
    public static RoutedUICommand Patient
    {
        get;
        private set;
    }

    public static RoutedUICommand History
    {
        get;
        private set;
    }

    public static RoutedUICommand lABI
    {
        get;
        private set;
    }

    public static RoutedUICommand lPulses
    {
        get;
        private set;
    }

    public static RoutedUICommand lDoppler
    {
        get;
        private set;
    }

    public static RoutedUICommand lPVR
    {
        get;
        private set;
    }

    public static RoutedUICommand lSegPressures
    {
        get;
        private set;
    }

    public static RoutedUICommand lExercise
    {
        get;
        private set;
    }

    public static RoutedUICommand lReactiveHyperemia
    {
        get;
        private set;
    }

    public static RoutedUICommand lDigits
    {
        get;
        private set;
    }

    public static RoutedUICommand lRaynauds
    {
        get;
        private set;
    }

    public static RoutedUICommand lPenile
    {
        get;
        private set;
    }

    public static RoutedUICommand uWBI
    {
        get;
        private set;
    }

    public static RoutedUICommand uPulses
    {
        get;
        private set;
    }

    public static RoutedUICommand uDoppler
    {
        get;
        private set;
    }

    public static RoutedUICommand uPVR
    {
        get;
        private set;
    }

    public static RoutedUICommand uSegPressures
    {
        get;
        private set;
    }

    public static RoutedUICommand uExercise
    {
        get;
        private set;
    }

    public static RoutedUICommand uReactiveHyperemia
    {
        get;
        private set;
    }

    public static RoutedUICommand uDigits
    {
        get;
        private set;
    }

    public static RoutedUICommand uRaynauds
    {
        get;
        private set;
    }

    public static RoutedUICommand uPalmarArch
    {
        get;
        private set;
    }

    public static RoutedUICommand uSteal
    {
        get;
        private set;
    }

    public static RoutedUICommand uThoracicOutletSyndrome
    {
        get;
        private set;
    }

    /// <summary>
    /// Holds the command whose access key is M; like the rest of the v set it has no key gesture.
    /// </summary>
    public static RoutedUICommand vLimbMeasure
    {
        get;
        private set;
    }

    public static RoutedUICommand vDopplerLegs
    {
        get;
        private set;
    }

    public static RoutedUICommand vDopplerArms
    {
        get;
        private set;
    }

    /// <summary>
    /// Last of the v set; raised only from a bound control or code.
    /// </summary>
    public static RoutedUICommand vReflux
    {
        get;
        private set;
    }
}
