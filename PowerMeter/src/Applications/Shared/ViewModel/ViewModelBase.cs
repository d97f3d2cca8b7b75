using Applications.Shared.View;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Applications.Shared.ViewModel
{
    /// <summary>
    /// Base class for all ViewModel classes in the application.
    /// It provides support for property change notifications.
    /// This class is abstract.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        #region Methods

        /// <summary>
        /// Method to notify UI of an update to a property in this class.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed on another thread after the
            // null check cannot cause a NullReferenceException.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #region Debugging Aides

        /// <summary>
        /// Method to warn the developer when this object has a property name that does not exist on this object.
        /// </summary>
        /// <param name="propertyName">Name of the property to verify.</param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real, public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
            {
                // A null or empty name is accepted because INotifyPropertyChanged treats it as
                // "all properties changed".
                return;
            }

            // TypeDescriptor sees public instance properties, including custom descriptors, and
            // returns null for an unknown name.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = @"Invalid property name: " + propertyName;

                // With the default false, an invalid name is passed over silently.
                if (this.ThrowOnInvalidPropertyName)
                {
                    throw new ArgumentException(msg);
                }
            }
        }

        /// <summary>
        /// Method returns whether an exception is thrown, or if false returned, when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; set; }

        #endregion Debugging Aides

        #endregion Methods

        #region PropertyChanged

        /// <summary>
        /// Event to raise when a property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged

        /// <summary>
        /// Method to get a service object from the service container.
        /// </summary>
        /// <typeparam name="TServiceContract"> The service interface type.</typeparam>
        /// <returns><see cref="TServiceContract">TServiceContract</see> object instance.</returns>
        public TServiceContract GetService<TServiceContract>()
            where TServiceContract : class
        {
            // This resolves from the single process-wide container and returns null when nothing
            // is registered for the type.
            return ServiceContainer.Instance.GetService<TServiceContract>();
        }
    }
}
