namespace Lemon.Core.Client.Bootstrap
{
    /// <summary>
    /// The ExportMetadata of a bootstrap.
    /// </summary>
    public interface IBootstrapData
    {
        int Order { get; }

        string Name { get; }
    }
}
