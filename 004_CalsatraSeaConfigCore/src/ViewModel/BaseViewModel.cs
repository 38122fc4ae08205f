/*
 * Base for view models that talk through one static mediator shared by all instances. Each
 * instance registers itself on construction and unregisters in Dispose, and subclasses answer
 * mediator messages in MessageNotification.
 */
using System;
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    public abstract class BaseViewModel : IViewModel, INotifyPropertyChanged, IViewModelColleague, IDisposable
    {
        #region ctor
        public BaseViewModel()
        {
            Mediator = BaseViewModel.mediatorInstance;
            // Subscribes this instance to "UpdateViewModel"; Dispose is the only place in this
            // class that undoes the registration.
            Mediator.Register(this, "UpdateViewModel");
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public abstract void MessageNotification(string message, object source, object args);

        [Browsable(false)]
        public ViewModelMediator Mediator { get; private set; }

        public static ViewModelMediator mediatorInstance = new ViewModelMediator();

        public virtual void Dispose()
        {
            mediatorInstance.Unregister(this);
        }
    }
}
