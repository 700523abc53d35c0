// Stand-in for ABP's Volo.Abp.DependencyInjection: the marker interfaces that conventional registration reads.
namespace Volo.Abp.DependencyInjection
{
    public interface ITransientDependency
    {
    }

    public interface ISingletonDependency
    {
    }
}
