/*
 * Holds up to four consequence view models and tells bindings when one is replaced. Each setter
 * disposes the view model it replaces before storing the new one, and Dispose releases every one
 * that is set.
 */
using System.ComponentModel;
using System;

namespace Calsatra.SeaConfig.Core
{
    public class IConsequenceVM : IDisposable, INotifyPropertyChanged
    {
        private IViewModel consq1;
        public IViewModel Consq1
        {
            get { return consq1; }
            // Example: assigning a new Consq1 first disposes the previous instance, then raises
            // PropertyChanged with "Consq1".
            set { if (consq1 != null) consq1.Dispose(); consq1 = value; OnPropertyChanged("Consq1"); }
        }

        private IViewModel consq2;
        public IViewModel Consq2
        {
            get { return consq2; }
            set { if (consq2 != null) consq2.Dispose(); consq2 = value; OnPropertyChanged("Consq2"); }
        }

        private IViewModel consq3;
        public IViewModel Consq3
        {
            get { return consq3; }
            set { if (consq3 != null) consq3.Dispose(); consq3 = value; OnPropertyChanged("Consq3"); }
        }

        private IViewModel consqSum;
        public IViewModel ConsqSum
        {
            get { return consqSum; }
            set { if (consqSum != null) consqSum.Dispose(); consqSum = value; OnPropertyChanged("ConsqSum"); }
        }

        public void Dispose()
        {
            if (Consq1 != null) Consq1.Dispose();
            if (consq2 != null) Consq2.Dispose();
            if (consq3 != null) Consq3.Dispose();
            if (consqSum != null) ConsqSum.Dispose();
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
