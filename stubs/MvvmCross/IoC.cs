// Stand-in for MvvmCross 5's IoC (MvvmCross.Platform.Mvx, MvvmCross.Platform.IoC): a container that
// holds singletons, lazy singletons and constructs types by constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.Platform.Exceptions;

namespace MvvmCross.Platform.Exceptions
{
    public class MvxException : Exception
    {
        public MvxException(string message) : base(message) { }
        public MvxException(string message, Exception innerException) : base(message, innerException) { }
    }
}

namespace MvvmCross.Platform.IoC
{
    public class MvxIoCResolveException : MvxException
    {
        public MvxIoCResolveException(string message) : base(message) { }
    }

    /// <summary>
    /// The container: each registered interface is answered by an instance, a lazily built singleton
    /// or a constructor; constructors get their parameters resolved from the container.
    /// </summary>
    public class MvxSimpleIoCContainer
    {
        private readonly Dictionary<Type, Func<object>> resolvers = new Dictionary<Type, Func<object>>();
        private readonly object syncRoot = new object();

        public static MvxSimpleIoCContainer Instance { get; private set; } = new MvxSimpleIoCContainer();

        /// <summary>
        /// Starts a new, empty container (as MvvmCross' setup and test base do).
        /// </summary>
        public static MvxSimpleIoCContainer Initialize()
        {
            Instance = new MvxSimpleIoCContainer();
            return Instance;
        }

        public bool CanResolve(Type type)
        {
            lock (syncRoot)
                return resolvers.ContainsKey(type);
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Func<object> resolver;
            lock (syncRoot)
            {
                if (!resolvers.TryGetValue(type, out resolver))
                {
                    resolved = null;
                    return false;
                }
            }
            resolved = resolver();
            return true;
        }

        public object Resolve(Type type)
        {
            if (!TryResolve(type, out var resolved))
                throw new MvxIoCResolveException("Failed to resolve type " + type.FullName);
            return resolved;
        }

        public void RegisterSingleton(Type type, object instance)
        {
            lock (syncRoot)
                resolvers[type] = () => instance;
        }

        public void RegisterLazySingleton(Type type, Func<object> constructor)
        {
            var lazy = new Lazy<object>(constructor);
            lock (syncRoot)
                resolvers[type] = () => lazy.Value;
        }

        public void RegisterType(Type type, Func<object> constructor)
        {
            lock (syncRoot)
                resolvers[type] = constructor;
        }

        /// <summary>
        /// Builds the type through its public constructor with the most parameters, each resolved from
        /// the container (or its default value where it has one).
        /// </summary>
        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (constructor == null)
                throw new MvxIoCResolveException("No public constructor on " + type.FullName);

            var arguments = new List<object>();
            foreach (var parameter in constructor.GetParameters())
            {
                if (TryResolve(parameter.ParameterType, out var argument))
                    arguments.Add(argument);
                else if (parameter.HasDefaultValue)
                    arguments.Add(parameter.DefaultValue);
                else
                    throw new MvxIoCResolveException($"Failed to resolve parameter {parameter.Name} of type {parameter.ParameterType.Name} when creating {type.FullName}");
            }
            try
            {
                return constructor.Invoke(arguments.ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw new MvxException("Failed to construct " + type.FullName, e.InnerException);
            }
        }
    }

    /// <summary>
    /// The type-registration chain of MvxApplication.CreatableTypes().EndingWith(..).AsInterfaces().
    /// </summary>
    public static class MvxTypeExtensions
    {
        public class ServiceTypeAndImplementationTypePair
        {
            public ServiceTypeAndImplementationTypePair(List<Type> serviceTypes, Type implementationType)
            {
                ServiceTypes = serviceTypes;
                ImplementationType = implementationType;
            }

            public List<Type> ServiceTypes { get; }
            public Type ImplementationType { get; }
        }

        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
        {
            return assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters)
                .Where(t => t.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Any());
        }

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string endingWith)
        {
            return types.Where(t => t.Name.EndsWith(endingWith, StringComparison.Ordinal));
        }

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
        {
            return types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces().ToList(), t));
        }

        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var container = MvxSimpleIoCContainer.Instance;
            foreach (var pair in pairs)
            {
                // One instance serves all interfaces of the type.
                var lazy = new Lazy<object>(() => container.IoCConstruct(pair.ImplementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    container.RegisterLazySingleton(serviceType, () => lazy.Value);
            }
        }
    }
}

namespace MvvmCross.Platform
{
    using MvvmCross.Platform.IoC;

    /// <summary>
    /// Static access to the container.
    /// </summary>
    public static class Mvx
    {
        private static MvxSimpleIoCContainer Container => MvxSimpleIoCContainer.Instance;

        public static T Resolve<T>() where T : class => (T)Container.Resolve(typeof(T));

        public static bool CanResolve<T>() where T : class => Container.CanResolve(typeof(T));

        public static void RegisterSingleton<T>(T instance) where T : class => Container.RegisterSingleton(typeof(T), instance);

        public static void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Container.RegisterType(typeof(TInterface), () => Container.IoCConstruct(typeof(TType)));

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Container.RegisterLazySingleton(typeof(TInterface), () => Container.IoCConstruct(typeof(TType)));

        public static void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => Container.RegisterSingleton(typeof(TInterface), Container.IoCConstruct(typeof(TType)));

        public static T IocConstruct<T>() where T : class => (T)Container.IoCConstruct(typeof(T));
    }
}
