/*
 * Drives a step-by-step screen from a list of PendingCriteriaModel steps, one of which is current.
 * The overall CriteriaMet is true only when every step's criteria are met. The view model listens
 * to the current step alone and re-announces CriteriaMet when that step changes. Clicking a step
 * marks all others complete and makes it current. Prepare must run before the commands exist. The
 * generic subclass adds a typed Prepare for navigation parameters.
 */
using MvvmCross.Commands;
using System.Linq;

namespace LorroTro.App.Core.Base
{
    public class PendingCriteriaViewModel : BaseViewModel
    {
        #region Data Members

        private PendingCriteriaModel _currentStep;

        #endregion

        #region Properties

        public bool CriteriaMet
        {
            get
            {
                // With an empty Steps list, All returns true, so having no steps counts as met.
                return Steps.All(s => s.CriteriaMet);
            }
        }

        public virtual PendingCriteriaModel CurrentStep
        {
            get
            {
                return _currentStep;
            }
            set
            {
                if (_currentStep == value)
                    return;

                // The handler moves from the old step to the new one, so only the current step is
                // listened to. Without the unsubscribe, an earlier step would keep raising
                // CriteriaMet.
                if (_currentStep != null)
                    _currentStep.PropertyChanged -= CurrentStep_PropertyChanged;

                _currentStep = value;

                if (_currentStep != null)
                    _currentStep.PropertyChanged += CurrentStep_PropertyChanged;

                // Both values depend on which step is current, so the view is told after each
                // switch.
                RaisePropertyChanged(() => CriteriaMet);
                RaisePropertyChanged(() => NextButtonText);
            }
        }

        public IMvxCommand NextButtonClickCommand { get; private set; }

        public virtual string NextButtonText
        {
            get
            {
                // Reads the label from the current step, so CurrentStep must be set before this is
                // read.
                return CurrentStep.NextButtonText;
            }
        }

        public IMvxCommand StepClickCommand { get; private set; }

        public MvvmCross.ViewModels.MvxObservableCollection<PendingCriteriaModel> Steps { get; } = new MvvmCross.ViewModels.MvxObservableCollection<PendingCriteriaModel>();

        #endregion

        #region Methods

        private void CurrentStep_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change on the current step re-raises the aggregate, not just a
            // CriteriaMet change, since CriteriaMet is recomputed over all steps on each read.
            RaisePropertyChanged(() => CriteriaMet);
        }

        /// <summary>
        /// Does nothing here; subclasses override it to act on the next button.
        /// </summary>
        public virtual void OnNextClick()
        {

        }

        public virtual void OnStepClick(PendingCriteriaModel item)
        {
            // Every step, the clicked one included, is first marked complete, and then the clicked
            // one is reset. For steps A, B and C with a click on B, A and C end true and B ends
            // false.
            foreach (var step in Steps)
                step.IsStepComplete = true;

            item.IsStepComplete = false;
            CurrentStep = item;
        }

        public override void Prepare()
        {
            base.Prepare();

            // Commands are created here rather than in a constructor, so they are null until
            // Prepare has run.
            NextButtonClickCommand = new MvxCommand(OnNextClick);
            StepClickCommand = new MvxCommand<PendingCriteriaModel>(OnStepClick);
        }

        #endregion
    }

    /// <summary>
    /// The constraint ties the parameter type to this class's nested NavigationParams, so derived
    /// view models pass that type or a subclass of it.
    /// </summary>
    public class PendingCriteriaViewModel<TNavigationParams> : PendingCriteriaViewModel, MvvmCross.ViewModels.IMvxViewModel<TNavigationParams> where TNavigationParams : PendingCriteriaViewModel<TNavigationParams>.NavigationParams
    {
        #region Methods

        /// <summary>
        /// Does nothing here; derived view models override it to read their navigation parameters.
        /// </summary>
        public virtual void Prepare(TNavigationParams parameter)
        {

        }

        #endregion

        #region Classes

        public class NavigationParams
        {
            public NavigationParams()
            {

            }
        }

        #endregion
    }
}
