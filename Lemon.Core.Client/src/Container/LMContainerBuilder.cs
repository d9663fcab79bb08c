/*
 * Collects MEF catalogs and a logger; Build then composes them into a CompositionContainer and
 * publishes it as LMContainer.Instance. UseLogger and UseCatalog must come before Build, which
 * reads them once.
 */
using Lemon.Core.Client.Logger;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace Lemon.Core.Client.Container
{
    /// <summary>
    /// Collects the catalogs and the logger, then builds the container LMContainer.Instance serves.
    /// </summary>
    public class LMContainerBuilder
    {
        private readonly AggregateCatalog _catalog = new AggregateCatalog();
        private ILogger _logger;

        public void UseLogger(ILogger logger)
        {
            _logger = logger;
        }

        public void UseCatalog(ComposablePartCatalog catalog)
        {
            _catalog.Catalogs.Add(catalog);
        }

        public void Build()
        {
            var container = new CompositionContainer(_catalog);
            // Adds the logger as an ILogger export, so parts that import ILogger receive this
            // instance.
            container.ComposeExportedValue(_logger);
            LMContainer.Instance = new LMContainer(container);
        }
    }
}
