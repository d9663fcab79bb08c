namespace Lemon.Core.Client.Http
{
    /// <summary>
    /// The HTTP status, the reply read as T (only for 200) and a message.
    /// </summary>
    public class HttpResult<T>
    {
        public int Status { get; set; }

        public T Data { get; set; }

        public string Message { get; set; }
    }
}
