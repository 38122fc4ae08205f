using System;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    using System.Windows;
    using System.Xml.Serialization;

    using Calsatra.SeaConfig.Core.Misc;

    /// <summary>
    /// Event class
    /// </summary>
    public class ViewModelInvalidInputArgs : EventArgs
    {
        #region Constructor
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="viewModel">view model</param>
        /// <param name="error">error</param>
        public ViewModelInvalidInputArgs(BaseViewModel viewModel, string error)
        {
            this.ViewModel = viewModel;
            this.Error = error;
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="viewModel">view model</param>
        /// <param name="error">error</param>
        /// <param name="propertyName">property name</param>
        public ViewModelInvalidInputArgs(BaseViewModel viewModel, string error, string propertyName)
            : this(viewModel, error)
        {
            // This runs after the chained constructor, so ViewModel and Error are already set.
            // With the two-argument constructor PropertyName stays null.
            this.PropertyName = propertyName;
        }
        #endregion

        #region Fields
        /// <summary>
        /// View model
        /// </summary>
        public BaseViewModel ViewModel;


        /// <summary>
        /// Property name
        /// </summary>
        public string PropertyName;


        /// <summary>
        /// Error name
        /// </summary>
        public string Error;
        #endregion
    }
}
