using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;

namespace Lemon.Core.Client.Container
{
    /// <summary>
    /// The client's MEF container; LMContainerBuilder.Build sets Instance.
    /// </summary>
    public class LMContainer
    {
        private readonly CompositionContainer _container;

        public static LMContainer Instance { get; internal set; }

        internal LMContainer(CompositionContainer container)
        {
            _container = container;
        }

        public T Resolve<T>()
        {
            return _container.GetExportedValue<T>();
        }

        /// <summary>
        /// A null contract name means the type's default contract.
        /// </summary>
        public T Resolve<T>(string contractName)
        {
            return contractName == null ? Resolve<T>() : _container.GetExportedValue<T>(contractName);
        }

        public IEnumerable<Lazy<T, TMetadata>> ResolveMany<T, TMetadata>()
        {
            return _container.GetExports<T, TMetadata>();
        }
    }
}
