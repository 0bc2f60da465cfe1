// Stand-in for Autofac.Integration.Mvc (Autofac.Mvc3), which no registry here serves.
// It holds only what Global.asax.cs calls: RegisterControllers and AutofacDependencyResolver.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;

namespace Autofac.Integration.Mvc
{
    public static class RegistrationExtensions
    {
        public static void RegisterControllers(this ContainerBuilder builder, params Assembly[] assemblies)
        {
            foreach (Type t in assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(IController).IsAssignableFrom(t) && !t.IsAbstract && t.Name.EndsWith("Controller")))
            {
                builder.RegisterType(t).InstancePerDependency();
            }
        }
    }

    public class AutofacDependencyResolver : IDependencyResolver
    {
        private readonly IContainer _container;

        public AutofacDependencyResolver(IContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// Resolves from the root container, unlike Autofac, which resolves from a per-request
        /// lifetime scope.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return _container.ResolveOptional(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            Type listType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return ((IEnumerable<object>)_container.Resolve(listType)).ToArray();
        }
    }
}
