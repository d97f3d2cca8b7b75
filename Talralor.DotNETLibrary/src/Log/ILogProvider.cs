/*
 * Factory for ILog loggers named by a string or a type, optionally scoped to a repository given as
 * an assembly or by name.
 */
using System;
using System.Reflection;

namespace Talralor.DotNETLibrary.Log
{
    public interface ILogProvider
    {
        ILog CreateLogger(string name);
        ILog CreateLogger(Type type);
        ILog CreateLogger(Assembly repositoryAssembly, string name);
        ILog CreateLogger(Assembly repositoryAssembly, Type type);
        ILog CreateLogger(string repository, string name);
        ILog CreateLogger(string repository, Type type);
    }
}
