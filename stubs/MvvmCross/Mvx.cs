// Stand-in for MvvmCross: Mvx.IoCProvider, a singleton container with constructor injection.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace MvvmCross
{
    /// <summary>Entry point to the shared IoC container.</summary>
    public static class Mvx
    {
        /// <summary>The container; a host may set a fresh one.</summary>
        public static MvxIoCProvider IoCProvider { get; set; } = new MvxIoCProvider();
    }

    /// <summary>Singletons by type, built lazily, and construction with constructor injection.</summary>
    public class MvxIoCProvider
    {
        private readonly ConcurrentDictionary<Type, Lazy<object>> _singletons = new ConcurrentDictionary<Type, Lazy<object>>();

        /// <summary>Registers a factory that runs once, on first resolve.</summary>
        public void RegisterSingleton<TInterface>(Func<TInterface> factory) where TInterface : class
            => _singletons[typeof(TInterface)] = new Lazy<object>(() => factory());

        /// <summary>Registers a ready instance.</summary>
        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => _singletons[typeof(TInterface)] = new Lazy<object>(() => instance);

        /// <summary>Returns the registered singleton; throws if none is registered.</summary>
        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        /// <summary>Returns false and null when nothing is registered for <typeparamref name="T"/>.</summary>
        public bool TryResolve<T>(out T resolved) where T : class
        {
            resolved = _singletons.TryGetValue(typeof(T), out var lazy) ? (T)lazy.Value : null;
            return resolved != null;
        }

        /// <summary>Builds <typeparamref name="T"/> through its widest public constructor, resolving each argument.</summary>
        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        internal object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Throw(e.InnerException);
                throw;
            }
        }

        private object Resolve(Type type)
            => _singletons.TryGetValue(type, out var lazy) ? lazy.Value : throw new InvalidOperationException($"No registration for {type.FullName}");
    }
}
