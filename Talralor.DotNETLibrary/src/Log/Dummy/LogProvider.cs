namespace Talralor.DotNETLibrary.Log.Dummy
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Provider that hands out a new DummyLog on every call; loggers are never cached or shared, so
    /// each caller disposes its own.
    /// </summary>
    public class LogProvider : ILogProvider
    {
        /// <summary>
        /// Creates a logger based on the log name.
        /// </summary>
        /// <param name="name">The name of the logger to create.</param>
        public ILog CreateLogger(string name) => new DummyLog(name);

        /// <summary>
        /// Creates a logger based on the type to use for the name.
        /// </summary>
        /// <param name="type">The type whose name to use for the logger.</param>
        public ILog CreateLogger(Type type) => new DummyLog(type);

        /// <summary>
        /// Creates a logger based on the repository assembly and the log name.
        /// </summary>
        /// <param name="repositoryAssembly">The assembly of the logger.</param>
        /// <param name="name">The name of the logger to create.</param>
        public ILog CreateLogger(Assembly repositoryAssembly, string name) => new DummyLog(repositoryAssembly, name);

        /// <summary>
        /// Creates a logger based on the repository assembly and the type to use for the name.
        /// </summary>
        /// <param name="repositoryAssembly">The assembly of the logger.</param>
        /// <param name="type">The type whose name to use for the logger.</param>
        public ILog CreateLogger(Assembly repositoryAssembly, Type type) => new DummyLog(repositoryAssembly, type);

        /// <summary>
        /// Creates a logger based on the repository name and the log name.
        /// </summary>
        /// <param name="repository">The name of the repository.</param>
        /// <param name="name">The name of the logger to create.</param>
        public ILog CreateLogger(string repository, string name) => new DummyLog(repository, name);

        /// <summary>
        /// Creates a logger based on the repository name and the type to use for the name.
        /// </summary>
        /// <param name="repository">The name of the repository.</param>
        /// <param name="type">The type whose name to use for the logger.</param>
        public ILog CreateLogger(string repository, Type type) => new DummyLog(repository, type);
    }
}
