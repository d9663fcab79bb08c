using System.Threading.Tasks;

namespace Lemon.Core.Client.Http
{
    /// <summary>
    /// Turns a remote reply of type TSource into a model.
    /// </summary>
    public interface IRemoteModelSerializer<TSource>
    {
        Task<T> DeSerializeAsync<T>(TSource obj);
    }
}
