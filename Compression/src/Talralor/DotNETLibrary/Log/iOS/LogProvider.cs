/*
 * Supplies ILog instances to the logging library, and every CreateLogger overload returns a new
 * Compression.ConsoleLogger built from the given name or type alone.
 */
using System;
using Talralor.DotNETLibrary.Log;

namespace Talralor.DotNETLibrary.Log.iOS
{
    public class LogProvider : ILogProvider
    {
        #region ILogProvider members

        public ILog CreateLogger(string name)
        {
            return new Compression.ConsoleLogger(name);
        }

        public ILog CreateLogger(Type type)
        {
            return new Compression.ConsoleLogger(type);
        }

        /// <summary>
        /// In this and the following overloads, the assembly or repository argument is ignored, so
        /// the same name from different repositories produces separate but identical console
        /// loggers.
        /// </summary>
        public ILog CreateLogger(System.Reflection.Assembly repositoryAssembly, string name)
        {
            return new Compression.ConsoleLogger(name);
        }

        public ILog CreateLogger(System.Reflection.Assembly repositoryAssembly, Type type)
        {
            return new Compression.ConsoleLogger(type);
        }

        public ILog CreateLogger(string repository, string name)
        {
            return new Compression.ConsoleLogger(name);
        }

        public ILog CreateLogger(string repository, Type type)
        {
            return new Compression.ConsoleLogger(type);
        }

        #endregion
    }
}
