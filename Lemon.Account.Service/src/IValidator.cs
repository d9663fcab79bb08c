/*
 * Generic check over a context; Valid returns true when it passes.
 */
namespace Lemon.Account.Service
{
    public interface IValidator<T>
    {
        bool Valid(T siginContext);
    }
}
