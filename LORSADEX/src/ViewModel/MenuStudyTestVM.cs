/*
 * Supplies the commands for the study test menu in three groups named by the prefixes l, u and v,
 * holding ten, twelve and four commands, plus one Visibility property per group. The constructor
 * calls CreateCommands, which only creates the command objects. Unlike the other menu view models,
 * it never touches InputBindingList, so none of these commands has a keyboard shortcut or gesture
 * text. The visibility properties have internal setters, so only code in the same assembly can
 * show or hide a group.
 */
using lorsadex.Common;
using lorsadex.Controller;
using System.Windows;

namespace lorsadex.ViewModel
{
    /// <summary>
    /// Main Study Test menu
    /// </summary>
    public class MenuStudyTestVM : BaseVM
    {
        public MenuStudyTestVM(PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
        }

        public SimpleCommand lPulsesCommand { get; private set; }
        public SimpleCommand lDopplerCommand { get; private set; }
        public SimpleCommand lPVRCommand { get; private set; }
        public SimpleCommand lSegPressuresCommand { get; private set; }
        public SimpleCommand lExerciseCommand { get; private set; }
        public SimpleCommand lReactiveHyperemiaCommand { get; private set; }
        public SimpleCommand lDigitsCommand { get; private set; }
        public SimpleCommand lRaynaudsCommand { get; private set; }
        public SimpleCommand lPenileCommand { get; private set; }
        public SimpleCommand lPoplitealEntrapmentCommand { get; private set; }

        /// <summary>
        /// The first eight u commands match the first eight l commands by name; the last four exist
        /// only in the u group.
        /// </summary>
        public SimpleCommand uPulsesCommand { get; private set; }
        public SimpleCommand uDopplerCommand { get; private set; }
        public SimpleCommand uPVRCommand { get; private set; }
        public SimpleCommand uSegPressuresCommand { get; private set; }
        public SimpleCommand uExerciseCommand { get; private set; }
        public SimpleCommand uReactiveHyperemiaCommand { get; private set; }
        public SimpleCommand uDigitsCommand { get; private set; }
        public SimpleCommand uRaynaudsCommand { get; private set; }
        public SimpleCommand uPalmarArchCommand { get; private set; }
        public SimpleCommand uRadialCompressedCommand { get; private set; }
        public SimpleCommand uStealCommand { get; private set; }
        public SimpleCommand uThoracicOutletSyndromeCommand { get; private set; }

        public SimpleCommand vLimbMeasureCommand { get; private set; }
        public SimpleCommand vDopplerLegsCommand { get; private set; }
        public SimpleCommand vDopplerArmsCommand { get; private set; }
        public SimpleCommand vRefluxCommand { get; private set; }

        /// <summary>
        /// Visibility.Visible is the enum's zero value, so until something sets this property the l
        /// group reports Visible.
        /// </summary>
        public Visibility TestsVisibleL
        {
            get { return testsVisibleL; }
            // Writing testsVisibleL directly instead would skip SetProperty, which every other
            // bound property in these view models goes through.
            internal set { SetProperty(ref testsVisibleL, value); }
        }
        private Visibility testsVisibleL;

        /// <summary>
        /// Same default as TestsVisibleL: Visible until set, independently of the other two groups.
        /// </summary>
        public Visibility TestsVisibleU
        {
            get { return testsVisibleU; }
            internal set { SetProperty(ref testsVisibleU, value); }
        }
        private Visibility testsVisibleU;

        public Visibility TestsVisibleV
        {
            get { return testsVisibleV; }
            internal set { SetProperty(ref testsVisibleV, value); }
        }
        private Visibility testsVisibleV;


        /// <summary>
        /// All twenty-six commands are plain new SimpleCommand instances; no property is set on any
        /// of them here.
        /// </summary>
        private void CreateCommands()
        {
            lPulsesCommand = new SimpleCommand();
            lDopplerCommand = new SimpleCommand();
            lPVRCommand = new SimpleCommand();
            lSegPressuresCommand = new SimpleCommand();
            lExerciseCommand = new SimpleCommand();
            lReactiveHyperemiaCommand = new SimpleCommand();
            lDigitsCommand = new SimpleCommand();
            lRaynaudsCommand = new SimpleCommand();
            lPenileCommand = new SimpleCommand();
            lPoplitealEntrapmentCommand = new SimpleCommand();

            uPulsesCommand = new SimpleCommand();
            uDopplerCommand = new SimpleCommand();
            uPVRCommand = new SimpleCommand();
            uSegPressuresCommand = new SimpleCommand();
            uExerciseCommand = new SimpleCommand();
            uReactiveHyperemiaCommand = new SimpleCommand();
            uDigitsCommand = new SimpleCommand();
            uRaynaudsCommand = new SimpleCommand();
            uPalmarArchCommand = new SimpleCommand();
            uRadialCompressedCommand = new SimpleCommand();
            uStealCommand = new SimpleCommand();
            uThoracicOutletSyndromeCommand = new SimpleCommand();

            vLimbMeasureCommand = new SimpleCommand();
            vDopplerLegsCommand = new SimpleCommand();
            vDopplerArmsCommand = new SimpleCommand();
            vRefluxCommand = new SimpleCommand();
        }
    }
}
