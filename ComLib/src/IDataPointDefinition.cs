using System;
using ComLib.DataPoint;

namespace ComLib
{
    /// <summary>
    /// DataPointDefinition is an info class to determine all properties of a given <see cref="DpId"/>.
    /// </summary>
    public interface IDataPointDefinition
    {
        #region [Properties]

        /// <summary>
        /// The data point ID.
        /// </summary>
        DpId ParameterId { get; }

        /// <summary>
        /// Number of instances.
        /// </summary>
        int NoOfInstances { get; }

        /// <summary>
        /// Version
        /// </summary>
        int Version { get; }

        /// <summary>
        /// Data point type.
        /// </summary>
        Type Type { get; }

        /// <summary>
        /// Minimum value of <see cref="DataPointNumber"/>.
        /// </summary>
        int Min { get; }

        /// <summary>
        /// Maximum value of <see cref="DataPointNumber"/>
        /// </summary>
        int Max { get; }

        /// <summary>
        /// Behavior of <see cref="DpId"/>.
        /// </summary>
        DpBehavior Behavior { get; }

        /// <summary>
        /// True, if the loading of this <see cref="DpId"/> by a user is prohibited.
        /// </summary>
        bool IsProtected { get; }

        /// <summary>
        /// True, if this <see cref="DpId"/> can be written.
        /// </summary>
        bool IsWritable { get; }

        /// <summary>
        /// True, if this <see cref="DpId"/> can be read.
        /// </summary>
        bool IsReadable { get; }

        /// <summary>
        /// True, if this <see cref="DpId"/> can send notifications.
        /// </summary>
        bool IsNotifiable { get; }

        /// <summary>
        /// True, if this <see cref="DpId"/> is a command.
        /// </summary>
        bool IsCommand { get; }

        #endregion

        #region [Methods]

        /// <summary>
        /// Checks if value is within min and max values.
        /// </summary>
        /// <param name="value">Value to check range.</param>
        void CheckRange(uint value);

        /// <summary>
        /// Checks if value is within min and max values.
        /// </summary>
        /// <param name="value">Value to check range.</param>
        void CheckRange(int value);

        /// <summary>
        /// Checks if value is within min and max values.
        /// </summary>
        /// <param name="value">Value to check range.</param>
        void CheckRange(string value);

        #endregion
    }
}
