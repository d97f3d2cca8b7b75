/*
 * Hands out Log4NetLogger instances through ILogProvider. Each CreateLogger overload forwards its
 * arguments to the matching constructor and returns a new instance per call. Repeated calls with
 * the same name therefore yield separate objects, each with its own Level and event subscribers.
 */
using System;

namespace Talralor.DotNETLibrary.Log.log4net
{
    using System.Reflection;
    using global::log4net.Config;
    using global::log4net.Repository;
    using JetBrains.Annotations;

    /// <summary>
    /// UsedImplicitly with WithMembers stops JetBrains code analysis from reporting this class and
    /// its members as unused.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class LogProvider : ILogProvider
    {
        [NotNull, UsedImplicitly]
        public ILog CreateLogger([NotNull] String name) => new Log4NetLogger(name);

        [NotNull, UsedImplicitly]
        public ILog CreateLogger([NotNull] Type type) => new Log4NetLogger(type);

        [NotNull, UsedImplicitly]
        public ILog CreateLogger([CanBeNull] Assembly repositoryAssembly, [NotNull] String name) =>
            new Log4NetLogger(repositoryAssembly, name);

        [NotNull, UsedImplicitly]
        public ILog CreateLogger([CanBeNull] Assembly repositoryAssembly, [NotNull] Type type) =>
            new Log4NetLogger(repositoryAssembly, type);

        [NotNull, UsedImplicitly]
        public ILog CreateLogger([NotNull] String repository, [NotNull] String name) => new Log4NetLogger(repository, name);

        [NotNull, UsedImplicitly]
        public ILog CreateLogger([NotNull] String repository, [NotNull] Type type) => new Log4NetLogger(repository, type);
    }
}
