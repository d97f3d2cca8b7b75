using System.ComponentModel;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace Applications.Shared.ViewModel
{
    /// <summary>
    /// Basisklasse für alle Viewmodels
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        /// <summary>
        ///     Implementierung INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reads the shared ServiceContainer and returns null when the contract is not registered.
        /// </summary>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            return ServiceContainer.Instance.GetService<TServiceContract>();
        }

        /// <summary>
        ///     Implementierung INotifyPropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #region Debugging Aides


        /// <summary>
        ///     Warns the developer if this object does not have
        ///     a public property with the specified name. This 
        ///     method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
                return;

            // Null or empty names return early above, because they signal that all properties
            // changed. An unknown name throws only when ThrowOnInvalidPropertyName is true.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                var msg = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                    throw new System.ArgumentException(msg);
            }
        }

 
        /// <summary>
        /// Defaults to false, so invalid names are ignored unless a subclass turns this on. The
        /// Conditional attribute removes calls, arguments included, from builds without DEBUG.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; set; }

        #endregion 

 
    }
}
