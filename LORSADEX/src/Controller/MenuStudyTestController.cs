/*
 * Drives a menu of lower-limb, upper-limb and vessel tests: HookCommands attaches an execute
 * handler and a can-execute predicate to each test command on the view model.
 * RaiseCanExecuteChanged first hides all three test panels and then signals every command. Each
 * predicate asks the PrimaryController whether its test applies, and if it does, it shows the
 * panel for that test's study type again. Executing a command records it as the controller's
 * LastCommand and activates the view for its test type, logging and reporting any failure.
 * HookCommands must run before any refresh, and UnhookCommands drops the view model so that later
 * refreshes do nothing.
 */
using System;
using lorsadex.ViewModel;
using lorsadex.data.study;

namespace lorsadex.Controller
{
	public class MenuStudyTestController : BaseController
	{
		/// <summary>
		/// View model bound by HookCommands and read by every predicate and handler below; it is
		/// null before hooking and after UnhookCommands, and RaiseCanExecuteChanged returns early
		/// in that state.
		/// </summary>
		private lorsadex.ViewModel.MenuStudyTestVM vm;

		#region Constructor
		/// <summary>
		/// The controller is kept by the base class and cast to PrimaryController in
		/// OnCanExecuteTest, so it must actually be a PrimaryController for the can-execute checks
		/// to work.
		/// </summary>
		public MenuStudyTestController(PrimaryController Controller) : base(Controller)
		{
		}

        #endregion

		#region HookCommands
		/// <summary>
		/// Assigns every OnExecute and OnCanExecute delegate on the given view model; each
		/// command's handler passes its own command object back into Command, so the pairs set here
		/// must match the handler bodies below.
		/// </summary>
		public void HookCommands(lorsadex.ViewModel.MenuStudyTestVM vm)
		{
			// The field is stored before the null check, so hooking null also drops any earlier
			// view model, with the same effect as UnhookCommands.
			this.vm = vm;
			if (vm == null)
            {
                return;
            }
            //run commands for LOWER
            vm.lPulsesCommand.OnExecute = new System.Action<Object>(lPulsesCommand);
            // Each handler is bound by method group, so renaming a handler requires renaming it
            // here as well.
            vm.lDopplerCommand.OnExecute = new System.Action<Object>(lDopplerCommand);
            vm.lPVRCommand.OnExecute = new System.Action<Object>(lPVRCommand);
            vm.lSegPressuresCommand.OnExecute = new System.Action<Object>(lSegPressuresCommand);
            vm.lExerciseCommand.OnExecute = new System.Action<Object>(lExerciseCommand);
            vm.lReactiveHyperemiaCommand.OnExecute = new System.Action<Object>(lReactiveHyperemiaCommand);
            vm.lDigitsCommand.OnExecute = new System.Action<Object>(lDigitsCommand);
            vm.lRaynaudsCommand.OnExecute = new System.Action<Object>(lRaynaudsCommand);
            vm.lPenileCommand.OnExecute = new System.Action<Object>(lPenileCommand);
            vm.lPoplitealEntrapmentCommand.OnExecute = new System.Action<Object>(lPoplitealEntrapmentCommand);

            //run commands for UPPER
            vm.uPulsesCommand.OnExecute = new System.Action<Object>(uPulsesCommand);
            vm.uDopplerCommand.OnExecute = new System.Action<Object>(uDopplerCommand);
            vm.uPVRCommand.OnExecute = new System.Action<Object>(uPVRCommand);
            vm.uSegPressuresCommand.OnExecute = new System.Action<Object>(uSegPressuresCommand);
            vm.uExerciseCommand.OnExecute = new System.Action<Object>(uExerciseCommand);
            vm.uReactiveHyperemiaCommand.OnExecute = new System.Action<Object>(uReactiveHyperemiaCommand);
            vm.uDigitsCommand.OnExecute = new System.Action<Object>(uDigitsCommand);
            vm.uRaynaudsCommand.OnExecute = new System.Action<Object>(uRaynaudsCommand);
            vm.uPalmarArchCommand.OnExecute = new System.Action<Object>(uPalmarArchCommand);
            vm.uRadialCompressedCommand.OnExecute = new System.Action<Object>(uRadialCompressedCommand);
            vm.uStealCommand.OnExecute = new System.Action<Object>(uStealCommand);
            vm.uThoracicOutletSyndromeCommand.OnExecute = new System.Action<Object>(uThoracicOutletSyndromeCommand);

            //run commands for VESSEL
            vm.vLimbMeasureCommand.OnExecute = new System.Action<Object>(vLimbMeasureCommand);
            vm.vDopplerLegsCommand.OnExecute = new System.Action<Object>(vDopplerLegsCommand);
            vm.vDopplerArmsCommand.OnExecute = new System.Action<Object>(vDopplerArmsCommand);
            vm.vRefluxCommand.OnExecute = new System.Action<Object>(vRefluxCommand);

            //Conditional Test Activations - LOWER
            vm.lPulsesCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lPulses);
            // Each predicate ignores its argument and differs only in the eTestType it forwards to
            // OnCanExecuteTest.
            vm.lDopplerCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lDoppler);
            vm.lPVRCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lPVR);
            vm.lSegPressuresCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lSegPressures);
            vm.lExerciseCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lExercise);
            vm.lReactiveHyperemiaCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lReactiveHyperemia);
            vm.lDigitsCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lDigits);
            vm.lRaynaudsCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lRaynauds);
            vm.lPenileCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lPenile);
            vm.lPoplitealEntrapmentCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_lPoplitealEntrapment);  

            //Conditional Test Activations - UPPER
            vm.uPulsesCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uPulses);
            vm.uDopplerCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uDoppler);
            vm.uPVRCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uPVR);
            vm.uSegPressuresCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uSegPressures);
            vm.uExerciseCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uExercise);
            vm.uReactiveHyperemiaCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uReactiveHyperemia);
            vm.uDigitsCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uDigits);
            vm.uRaynaudsCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uRaynauds);
            vm.uPalmarArchCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uPalmarArch);
            vm.uRadialCompressedCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uRadialCompressed);
            vm.uStealCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uSteal);
            // The thoracic outlet command uses the short-named predicate OnCanExecute_uTOS, which
            // maps to eTestType.uThoracicOutletSyndrome.
            vm.uThoracicOutletSyndromeCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_uTOS);
            
            //Conditional Test Activations - VESSEL
            vm.vLimbMeasureCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_vLimbMeasure);
            vm.vDopplerLegsCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_vDopplerLegs);
            vm.vDopplerArmsCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_vDopplerArms);
            vm.vRefluxCommand.OnCanExecute = new System.Predicate<Object>(OnCanExecute_vReflux);
        }

        /// <summary>
        /// Only the reference is cleared; the delegates assigned in HookCommands stay attached to
        /// the old view model's commands.
        /// </summary>
        public void UnhookCommands()
		{
			vm = null;
        }

        /// <summary>
        /// Call this after anything that can change which tests apply; it must follow HookCommands,
        /// because with no view model it returns without touching anything.
        /// </summary>
        public void RaiseCanExecuteChanged()
		{
			if (vm == null)
			{
				return;
			}

			//Set Tests Visible to false for reset
			vm.TestsVisibleU = System.Windows.Visibility.Hidden;
			// Visibility is only ever set back to Visible inside OnCanExecuteTest, so resetting
			// all three panels here lets a panel whose tests no longer apply stay hidden after the
			// predicates are evaluated again.
			vm.TestsVisibleL = System.Windows.Visibility.Hidden;
			vm.TestsVisibleV = System.Windows.Visibility.Hidden;

			//Raise Can Execute commands for LOWER
			vm.lPulsesCommand.RaiseCanExecuteChanged();
            // Every command hooked above is signalled here, so a new command added in HookCommands
            // also needs a line in this list, or its panel may never become visible.
            vm.lDopplerCommand.RaiseCanExecuteChanged();
            vm.lPVRCommand.RaiseCanExecuteChanged();
            vm.lSegPressuresCommand.RaiseCanExecuteChanged();
            vm.lExerciseCommand.RaiseCanExecuteChanged();
            vm.lReactiveHyperemiaCommand.RaiseCanExecuteChanged();
            vm.lDigitsCommand.RaiseCanExecuteChanged();
			vm.lRaynaudsCommand.RaiseCanExecuteChanged();
            vm.lPenileCommand.RaiseCanExecuteChanged();
            vm.lPoplitealEntrapmentCommand.RaiseCanExecuteChanged();

            //Raise Can Execute commands for UPPER
            vm.uPulsesCommand.RaiseCanExecuteChanged();
            vm.uDopplerCommand.RaiseCanExecuteChanged();
            vm.uPVRCommand.RaiseCanExecuteChanged();
            vm.uSegPressuresCommand.RaiseCanExecuteChanged();
            vm.uExerciseCommand.RaiseCanExecuteChanged();
            vm.uReactiveHyperemiaCommand.RaiseCanExecuteChanged();
            vm.uDigitsCommand.RaiseCanExecuteChanged();
            vm.uRaynaudsCommand.RaiseCanExecuteChanged();
            vm.uPalmarArchCommand.RaiseCanExecuteChanged();
            vm.uRadialCompressedCommand.RaiseCanExecuteChanged();
            vm.uStealCommand.RaiseCanExecuteChanged();
            vm.uThoracicOutletSyndromeCommand.RaiseCanExecuteChanged(); 

            //Raise Can Execute commands for VESSEL
            vm.vLimbMeasureCommand.RaiseCanExecuteChanged();
            vm.vDopplerLegsCommand.RaiseCanExecuteChanged();
            vm.vDopplerArmsCommand.RaiseCanExecuteChanged();
			vm.vRefluxCommand.RaiseCanExecuteChanged();
		}

        #endregion


        #region OnCanExecuteTest
        /// <summary>
        /// Shared body of every predicate: it returns the PrimaryController's answer unchanged and,
        /// as a side effect, shows the panel of the test's study type when the answer is true.
        /// </summary>
        private bool OnCanExecuteTest(eTestType testType)
        {
            // This is an explicit cast, so a base Controller that is not a PrimaryController
            // throws InvalidCastException here, inside the UI's can-execute query.
            bool returnValue = ((PrimaryController)Controller).OnCanExecuteTest(testType);

			//Get Tests Visible to true to paint Tests panel because one or more Tests are applicable
			if (returnValue == true)
			{
				// For example, if the controller allows a test that CTest.GetStudyType reports as
				// UPPER, TestsVisibleU becomes Visible; a false answer, or a study type with no
				// case here, leaves all three panels as they were.
				switch (CTest.GetStudyType(testType))
				{
					case eStudyType.UPPER:
						vm.TestsVisibleU = System.Windows.Visibility.Visible;
						break;

					case eStudyType.LOWER:
						vm.TestsVisibleL = System.Windows.Visibility.Visible;
						break;

					// The VENOUS study type feeds the panel flag named V, which also holds the
					// vessel commands.
					case eStudyType.VENOUS:
						vm.TestsVisibleV = System.Windows.Visibility.Visible;
						break;

				}
				

			}

			// This method never sets a panel back to Hidden; only RaiseCanExecuteChanged does
			// that.
			return returnValue;
        }

		#endregion

		#region OnCanExecute_l,u/test name/
		#region LOWER
		/// <summary>
		/// The command parameter is ignored; only the fixed test type decides whether the command
		/// is enabled.
		/// </summary>
		private bool OnCanExecute_lPulses(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lPulses);
		}

		private bool OnCanExecute_lDoppler(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lDoppler);
		}

		private bool OnCanExecute_lPVR(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lPVR);
		}

		private bool OnCanExecute_lSegPressures(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lSegPressures);
		}

		private bool OnCanExecute_lExercise(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lExercise);
		}

		private bool OnCanExecute_lReactiveHyperemia(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lReactiveHyperemia);
		}

		private bool OnCanExecute_lDigits(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lDigits);
		}

		private bool OnCanExecute_lRaynauds(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lRaynauds);
		}

		private bool OnCanExecute_lPenile(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lPenile);
		}

		private bool OnCanExecute_lPoplitealEntrapment(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.lPoplitealEntrapment);
		}

		#endregion
		#region UPPER
		/// <summary>
		/// Upper-limb predicates follow the same pattern as the lower-limb ones, each forwarding
		/// one fixed eTestType.
		/// </summary>
		private bool OnCanExecute_uPulses(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uPulses);
		}

		private bool OnCanExecute_uDoppler(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uDoppler);
		}

		private bool OnCanExecute_uPVR(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uPVR);
		}

		private bool OnCanExecute_uSegPressures(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uSegPressures);
		}

		private bool OnCanExecute_uExercise(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uExercise);
		}

		private bool OnCanExecute_uReactiveHyperemia(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uReactiveHyperemia);
		}

		private bool OnCanExecute_uDigits(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uDigits);
		}

		private bool OnCanExecute_uRaynauds(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uRaynauds);
		}

		private bool OnCanExecute_uPalmarArch(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uPalmarArch);
		}
		private bool OnCanExecute_uRadialCompressed(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uRadialCompressed);
		}

		private bool OnCanExecute_uSteal(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.uSteal);
		}

		private bool OnCanExecute_uTOS(System.Object obj)
		{
			// This predicate is paired with uThoracicOutletSyndromeCommand in HookCommands.
			return OnCanExecuteTest(eTestType.uThoracicOutletSyndrome);
		}

		#endregion
		#region VESSEL
		/// <summary>
		/// Vessel predicates use the same pattern; this one forwards eTestType.vLimbSurfMeasure
		/// rather than a value named after the command.
		/// </summary>
		private bool OnCanExecute_vLimbMeasure(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.vLimbSurfMeasure);
		}

		private bool OnCanExecute_vDopplerLegs(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.vDopplerLegs);
		}

		private bool OnCanExecute_vDopplerArms(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.vDopplerArms);
		}


		private bool OnCanExecute_vReflux(System.Object obj)
		{
			return OnCanExecuteTest(eTestType.vReflux);
		}
		#endregion

		#endregion /*OnCanExecute_l,u/test name/*/

		#region l,u,v/testname
		/// <summary>
		/// Common path for every execute handler: it stores the command that was run and switches
		/// the active view to the given test type.
		/// </summary>
		private void Command(eTestType TestType, Common.SimpleCommand simpleCommand)
		{
			try
			{

				// LastCommand is assigned before the view switch, so it stays recorded even if
				// SetActiveViewData throws.
				Controller.LastCommand = simpleCommand;
				// activate new view
				Controller.SetActiveViewData(TestType);


			}
			catch (Exception ex)
			{
				// The exception is logged before the user sees the generic message, because the
				// notification text carries none of the exception's details.
				drabetia.share.utils.CLogger.Log.Error(ex);
				NotifyError("Failed to navigate test.");
			}

		}

        /// <summary>
        /// Handlers ignore the command parameter and pass their own command object from the view
        /// model, so vm must still be set when a command fires.
        /// </summary>
        private void lPulsesCommand(System.Object param)
        {
           Command(eTestType.lPulses, vm.lPulsesCommand);
        }

		private void lDopplerCommand(System.Object param)
		{
			Command(eTestType.lDoppler, vm.lDopplerCommand);
		}

		private void lPVRCommand(System.Object param)
		{
			Command(eTestType.lPVR, vm.lPVRCommand);
		}

		private void lSegPressuresCommand(System.Object param)
		{
			Command(eTestType.lSegPressures, vm.lSegPressuresCommand);
		}

		private void lExerciseCommand(System.Object param)
		{
			Command(eTestType.lExercise, vm.lExerciseCommand);
		}

		private void lReactiveHyperemiaCommand(System.Object param)
		{
			Command(eTestType.lReactiveHyperemia, vm.lReactiveHyperemiaCommand);
		}

		private void lDigitsCommand(System.Object param)
		{
			Command(eTestType.lDigits, vm.lDigitsCommand);
		}

		private void lRaynaudsCommand(System.Object param)
		{
			Command(eTestType.lRaynauds, vm.lRaynaudsCommand);
		}

		private void lPenileCommand(System.Object param)
		{
			Command(eTestType.lPenile, vm.lPenileCommand);
		}

		private void lPoplitealEntrapmentCommand(System.Object param)
		{
			Command(eTestType.lPoplitealEntrapment, vm.lPoplitealEntrapmentCommand);
		}

        /// <summary>
        /// Upper-limb handlers mirror the lower-limb ones, one fixed eTestType per command.
        /// </summary>
        private void uPulsesCommand(System.Object param)
        {
            Command(eTestType.uPulses, vm.uPulsesCommand);
        }

        private void uDopplerCommand(System.Object param)
        {
            Command(eTestType.uDoppler, vm.uDopplerCommand);
        }

        private void uPVRCommand(System.Object param)
        {
            Command(eTestType.uPVR, vm.uPVRCommand);
        }

        private void uSegPressuresCommand(System.Object param)
        {
            Command(eTestType.uSegPressures, vm.uSegPressuresCommand);
        }

        private void uExerciseCommand(System.Object param)
        {
            Command(eTestType.uExercise, vm.uExerciseCommand);
        }

        private void uReactiveHyperemiaCommand(System.Object param)
        {
            Command(eTestType.uReactiveHyperemia, vm.uReactiveHyperemiaCommand);
        }

        private void uDigitsCommand(System.Object param)
        {
            Command(eTestType.uDigits, vm.uDigitsCommand);
        }

        private void uRaynaudsCommand(System.Object param)
        {
            Command(eTestType.uRaynauds, vm.uRaynaudsCommand);
        }

        private void uPalmarArchCommand(System.Object param)
        {
            Command(eTestType.uPalmarArch, vm.uPalmarArchCommand);
        }
		/// <summary>
		/// Radial compressed and steal handlers pair with the predicates of the same names in
		/// HookCommands.
		/// </summary>
		private void uRadialCompressedCommand(System.Object param)
		{
			Command(eTestType.uRadialCompressed, vm.uRadialCompressedCommand);
        }
		private void uStealCommand(System.Object param)
        {
            Command(eTestType.uSteal, vm.uStealCommand);
        }

        private void uThoracicOutletSyndromeCommand(System.Object param)
        {
            // The full enum name is used here, while the predicate for this command uses the short
            // name uTOS.
            Command(eTestType.uThoracicOutletSyndrome, vm.uThoracicOutletSyndromeCommand);
        }

        /// <summary>
        /// Vessel handlers follow the same pattern; this one sends eTestType.vLimbSurfMeasure
        /// together with vm.vLimbMeasureCommand.
        /// </summary>
        private void vLimbMeasureCommand(System.Object param)
        {
            Command(eTestType.vLimbSurfMeasure, vm.vLimbMeasureCommand);
        }

        private void vDopplerLegsCommand(System.Object param)
        {
            // The legs and arms Doppler handlers differ only in the eTestType and command they
            // pass.
            Command(eTestType.vDopplerLegs, vm.vDopplerLegsCommand);
        }

        private void vDopplerArmsCommand(System.Object param)
        {
            Command(eTestType.vDopplerArms, vm.vDopplerArmsCommand);
        }

        private void vRefluxCommand(System.Object param)
        {
            // Last handler hooked in HookCommands; the reflux command is also the last one
            // signalled in RaiseCanExecuteChanged.
            Command(eTestType.vReflux, vm.vRefluxCommand);
        }

        #endregion
    }
}
