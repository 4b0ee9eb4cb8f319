/*
 * Declares a type that can produce a value of T through Cast.
 */
namespace MELRALIX.Utility
{
    public interface ICast<T>
    {
        T Cast();
    }
}
