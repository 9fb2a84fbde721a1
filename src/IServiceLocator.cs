/*
 * Resolves a service instance by its type through a single generic lookup.
 */
namespace LorneTro
{
    public interface IServiceLocator
    {
        TService Locate<TService>();
    }
}
