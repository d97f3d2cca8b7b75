using System;

namespace Talralor.BleLibrary.Utility {
    /// <summary>
    /// A helper class to convert from <see cref="BleResult"/> to <see cref="Exception"/> and vice versa.
    /// </summary>
    public static class ExceptionHelper {
        /// <summary>
        /// Converts a <see cref="BleResult"/> to an <see cref="Exception"/>.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="message">The message.</param>
        /// <returns>An exceptions whose type depends on the result.</returns>
        public static Exception ResultToException(BleResult result, string message) {
            // The result name is appended so the message still names the BLE code when the
            // exception type is a generic one such as TimeoutException.
            var composedMessage = $"{message} ({result})";
            switch (result) {
                case BleResult.NotConnected:
                    return new NotConnectedException(composedMessage);
                case BleResult.NotConnectable:
                    return new NotConnectableException(composedMessage);
                case BleResult.Timeout:
                    return new TimeoutException(composedMessage);
                case BleResult.NotSupported:
                    return new NotSupportedException(composedMessage);
            }

            // Every result without a dedicated exception type, including Success, ends up here and
            // keeps its code in BleException.Result.
            return new BleException(result, composedMessage);
        }

        /// <summary>
        /// Converts an <see cref="Exception"/> to an <see cref="BleResult"/>.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>The result; never <see cref="BleResult.Success"/> or <see cref="BleResult.Pending"/>.</returns>
        public static BleResult ExceptionToResult(Exception exception) {
            // Exact type comparison is used, so subclasses of these exceptions do not match and
            // fall through to Failure.
            if (exception.GetType() == typeof(NotConnectedException))
                return BleResult.NotConnected;
            if (exception.GetType() == typeof(NotConnectableException))
                return BleResult.NotConnectable;
            if (exception.GetType() == typeof(TimeoutException))
                return BleResult.Timeout;
            if (exception.GetType() == typeof(NotSupportedException))
                return BleResult.NotSupported;
            // Only an exact BleException keeps its stored result; the null-conditional guards the
            // cast even though the type check already passed.
            if (exception.GetType() == typeof(BleException))
                return (exception as BleException)?.Result ?? BleResult.Failure;

            return BleResult.Failure;
        }
    }
}
