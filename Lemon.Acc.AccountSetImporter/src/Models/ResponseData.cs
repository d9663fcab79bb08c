namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// The result of a pack: success, the failure message, the data and the package file.
    /// </summary>
    public class ResponseData<T>
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public T Data { get; set; }

        public string FilePath { get; set; }
    }
}
