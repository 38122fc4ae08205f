// Replacement for Unity.ServiceLocation's UnityServiceLocator (package not served): a CommonServiceLocator over a Unity container.
using System;
using System.Collections.Generic;
using CommonServiceLocator;

namespace Unity.ServiceLocation
{
    /// <summary>
    /// Resolves the service locator's requests from a Unity container.
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        /// <summary>
        /// Unlike Unity's locator, this one never disposes the container.
        /// </summary>
        private readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return container.ResolveAll(serviceType);
        }
    }
}
