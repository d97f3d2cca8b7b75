using Applications.Shared.Model;
using Talralor.DotNETLibrary.Log;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Applications.Shared.ViewModel
{
    /// <summary>
    /// A base class for the application's view models that provides a property changed event.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private bool m_ThrowOnInvalidPropertyName;

        #region INotifyPropertyChanged Members

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null dereference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Calls to this method are removed unless DEBUG is defined, so release builds never check
        /// names.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // A null or empty name stands for all properties changed, so it is accepted.
            if (string.IsNullOrEmpty(propertyName)) return;
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
                // With the default of false, an unknown name is silently ignored.
                if (ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
            }
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns whether an exception is thrown when an invalid property name
        /// is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName
        {
            get { return this.m_ThrowOnInvalidPropertyName; }
            set { this.m_ThrowOnInvalidPropertyName = value; }
        }

        #endregion // INotifyPropertyChanged Members

        /// <summary>
        /// Resolves from the shared ServiceContainer singleton and returns null if no service is
        /// registered for the type.
        /// </summary>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            return ServiceContainer.Instance.GetService<TServiceContract>();
        }
    }
}
