using Lemon.Acc.Metadata;
using System.Threading.Tasks;

namespace Lemon.Acc.Service
{
    public interface IMenuService
    {
        /// <summary>
        /// The cached menu, fetched on first use.
        /// </summary>
        Task<LMMenu> GetMenuAsync();

        /// <summary>
        /// Fetches the menu again.
        /// </summary>
        Task<LMMenu> LoadMenuAsync();
    }
}
