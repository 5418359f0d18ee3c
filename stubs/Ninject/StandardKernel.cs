// Stand-in for Ninject's StandardKernel (the package is not served here): only the members
// CapPerformer calls. Constructor arguments are resolved from the bindings; an unbound concrete
// class is built through its constructor the same way, anew each time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ninject
{
    public class StandardKernel
    {
        private readonly Dictionary<Type, Binding> _bindings = new Dictionary<Type, Binding>();

        public BindingSyntax<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            lock (_bindings)
            {
                _bindings[typeof(T)] = binding;
            }
            return new BindingSyntax<T>(binding);
        }

        public T Get<T>()
        {
            return (T)Get(typeof(T));
        }

        private object Get(Type service)
        {
            // One lock for the whole resolution, so a singleton is built only once.
            lock (_bindings)
            {
                if (!_bindings.TryGetValue(service, out var binding))
                {
                    if (service.IsAbstract || service.IsInterface)
                    {
                        throw new InvalidOperationException($"No binding for {service.FullName}");
                    }
                    return Create(service);
                }
                if (binding.Instance != null)
                {
                    return binding.Instance;
                }
                var instance = Create(binding.Implementation);
                if (binding.IsSingleton)
                {
                    binding.Instance = instance;
                }
                return instance;
            }
        }

        private object Create(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault() ?? throw new InvalidOperationException($"No public constructor on {type.FullName}");
            var arguments = constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }

    public class Binding
    {
        internal Binding(Type service)
        {
            Implementation = service;
        }

        internal Type Implementation { get; set; }

        internal object Instance { get; set; }

        internal bool IsSingleton { get; set; }
    }

    public class BindingSyntax<T>
    {
        private readonly Binding _binding;

        internal BindingSyntax(Binding binding)
        {
            _binding = binding;
        }

        public BindingSyntax<T> ToSelf()
        {
            _binding.Implementation = typeof(T);
            return this;
        }

        public BindingSyntax<T> To<TImplementation>() where TImplementation : T
        {
            _binding.Implementation = typeof(TImplementation);
            return this;
        }

        public BindingSyntax<T> ToConstant(T value)
        {
            _binding.Instance = value;
            return this;
        }

        public BindingSyntax<T> InSingletonScope()
        {
            _binding.IsSingleton = true;
            return this;
        }
    }
}
