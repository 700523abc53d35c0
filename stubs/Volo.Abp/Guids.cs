// Stand-in for ABP's Volo.Abp.Guids.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class SimpleGuidGenerator : IGuidGenerator, ISingletonDependency
    {
        public static SimpleGuidGenerator Instance { get; } = new();

        /// <summary>
        /// Random ids, where ABP's default generator is SequentialGuidGenerator.
        /// </summary>
        public Guid Create() => Guid.NewGuid();
    }
}
