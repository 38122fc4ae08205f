using System;
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Base of the wizard's view models: all share one mediator, and each refreshes on "UpdateViewModel", which
    /// AppDeployConfigProcessor sends after every processing pass.
    /// </summary>
    public abstract class WizardViewModel : IViewModel, INotifyPropertyChanged, IViewModelColleague, IDisposable
    {
        /// <summary>
        /// One static mediator is shared by every wizard view model, so messages sent by any
        /// colleague reach all registered instances.
        /// </summary>
        public static ViewModelMediator mediatorInstance = new ViewModelMediator();

        protected WizardViewModel()
        {
            Mediator = WizardViewModel.mediatorInstance;
            // Registration runs in the base constructor, before a derived constructor body, so a
            // message sent during construction can reach a partly built instance.
            Mediator.Register(this, "UpdateViewModel");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [Browsable(false)]
        public ViewModelMediator Mediator { get; private set; }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract void MessageNotification(string message, object source, object args);

        public virtual void Dispose()
        {
            // Overrides should call this base, or the instance stays registered with the shared
            // mediator.
            Mediator.Unregister(this);
        }
    }
}
