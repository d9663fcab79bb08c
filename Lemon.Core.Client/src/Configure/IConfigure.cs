namespace Lemon.Core.Client.Configure
{
    /// <summary>
    /// Settings read by "file.key" paths, e.g. "account.signInUrl".
    /// </summary>
    public interface IConfigure
    {
        string Get(string path);

        T Get<T>(string path);

        bool TryGet<T>(string path, out T value);

        bool Save<T>(string path, T value);
    }
}
