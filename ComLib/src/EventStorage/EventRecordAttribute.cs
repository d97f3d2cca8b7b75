using System;

namespace ComLib.EventStorage
{
    /// <summary>
    /// <see cref="EventRecordAttribute"/> defines data point version.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    internal class EventRecordAttribute : Attribute
    {
        #region [Constructors]

        /// <summary>
        /// Create a new <see cref="EventRecordAttribute"/>.
        /// </summary>
        /// <param name="version">Data point version.</param>
        public EventRecordAttribute(int version)
        {
            // The version is fixed per class because the attribute allows one use and is not
            // inherited.
            Version = version;
        }

        #endregion

        #region [Properties]

        /// <summary>
        /// Data point version.
        /// </summary>
        public int Version { get; }

        #endregion
    }
}
