/*
 * Lets Web API resolve its services from a Unity container. A failed resolution comes back as null
 * or an empty list instead of throwing. Each scope wraps a child of the container it was made
 * from. Disposing a resolver disposes only the container it holds, so ending a scope releases that
 * child.
 */
using System;
using System.Collections.Generic;
using System.Web.Http.Dependencies;
using Unity;
using Unity.Exceptions;

namespace BRARENEX.Rush.Api
{
    /// <summary>
    /// Web API's dependency resolver over the Unity container; each request gets a child container.
    /// </summary>
    public class UnityResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;

        public UnityResolver(IUnityContainer container)
        {
            _container = container;
        }

        public object GetService(Type serviceType)
        {
            try
            {
                return _container.Resolve(serviceType);
            }
            catch (ResolutionFailedException)
            {
                // Web API treats null as "not registered" and falls back to its own default
                // service.
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return _container.ResolveAll(serviceType);
            }
            catch (ResolutionFailedException)
            {
                return new List<object>();
            }
        }

        public IDependencyScope BeginScope()
        {
            // Each scope gets a new child container, which is disposed with the scope.
            return new UnityResolver(_container.CreateChildContainer());
        }

        public void Dispose()
        {
            _container.Dispose();
        }
    }
}
