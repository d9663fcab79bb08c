/*
 * Contract for the background parts that ServiceEntry starts and stops as a group.
 */
namespace ValteTia.ShareService.Impl
{
    interface ILMWindowsService
    {
        void Start();

        void Stop();
    }
}
