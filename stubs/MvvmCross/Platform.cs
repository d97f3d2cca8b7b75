// Stand-in for MvvmCross 5's platform helpers: colours (MvvmCross.Platform.UI), value converters
// (MvvmCross.Platform.Converters), logging (MvvmCross.Platform.Logging) and the main-thread
// dispatcher (MvvmCross.Platform.Core).
using System;
using System.Globalization;

namespace MvvmCross.Platform.UI
{
    public class MvxColor
    {
        public MvxColor(int argb)
        {
            ARGB = argb;
        }

        public MvxColor(int red, int green, int blue, int alpha = 255)
        {
            ARGB = (alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF);
        }

        public int ARGB { get; }
        public int A => (ARGB >> 24) & 0xFF;
        public int R => (ARGB >> 16) & 0xFF;
        public int G => (ARGB >> 8) & 0xFF;
        public int B => ARGB & 0xFF;

        /// <summary>
        /// "#RRGGBB" (opaque) or "#AARRGGBB", with or without the '#'.
        /// </summary>
        public static MvxColor ParseHexString(string hexString)
        {
            var hex = hexString.TrimStart('#');
            var value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6)
                value |= 0xFF000000;
            else if (hex.Length != 8)
                throw new FormatException("Colour must be #RRGGBB or #AARRGGBB: " + hexString);
            return new MvxColor(unchecked((int)value));
        }

        public override bool Equals(object obj) => obj is MvxColor other && other.ARGB == ARGB;
        public override int GetHashCode() => ARGB;
        public override string ToString() => "#" + ARGB.ToString("X8");
    }

    public static class MvxColors
    {
        public static MvxColor White { get; } = new MvxColor(255, 255, 255);
        public static MvxColor Transparent { get; } = new MvxColor(0, 0, 0, 0);
    }
}

namespace MvvmCross.Platform.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert((TFrom)value, targetType, parameter, culture);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack((TTo)value, targetType, parameter, culture);

        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotImplementedException();
    }
}

namespace MvvmCross.Platform.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);
    }

    public static class MvxLogExtensions
    {
        public static void Trace(this IMvxLog logger, string message) => logger.Log(MvxLogLevel.Trace, () => message);

        public static void Debug(this IMvxLog logger, string message) => logger.Log(MvxLogLevel.Debug, () => message);

        public static void DebugException(this IMvxLog logger, string message, Exception exception)
            => logger.Log(MvxLogLevel.Debug, () => message, exception);
    }

    /// <summary>
    /// A log that writes the messages at or above its level to a text writer (the console by default).
    /// </summary>
    public class MvxTextWriterLog : IMvxLog
    {
        private readonly MvxLogLevel minimumLevel;
        private readonly System.IO.TextWriter writer;

        public MvxTextWriterLog(MvxLogLevel minimumLevel, System.IO.TextWriter writer = null)
        {
            this.minimumLevel = minimumLevel;
            this.writer = writer ?? Console.Out;
        }

        public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
        {
            if (logLevel < minimumLevel || messageFunc == null)
                return logLevel >= minimumLevel;
            var message = messageFunc();
            if (formatParameters != null && formatParameters.Length > 0)
                message = string.Format(message, formatParameters);
            writer.WriteLine($"[{logLevel}] {message}" + (exception != null ? " " + exception.Message : ""));
            return true;
        }
    }
}

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action, bool maskExceptions = true);
    }

    /// <summary>
    /// The dispatcher of a host whose main thread is the caller's (a console has no UI loop): runs the
    /// action at once; masked exceptions are swallowed as MvvmCross' dispatchers do.
    /// </summary>
    public class MvxImmediateMainThreadDispatcher : IMvxMainThreadDispatcher
    {
        public bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (!maskExceptions)
            {
                action();
                return true;
            }
            try
            {
                action();
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
