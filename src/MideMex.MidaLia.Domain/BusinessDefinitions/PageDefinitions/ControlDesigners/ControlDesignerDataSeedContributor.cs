/*
 * Hooks control designer seeding into ABP's data seeding run: each SeedAsync call is passed
 * unchanged, with its context, to ControlDesignerDataSeeder, which does the work.
 */
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners
{
    public class ControlDesignerDataSeedContributor : IDataSeedContributor, ITransientDependency
    {
        private readonly ControlDesignerDataSeeder _controlDesignerDataSeeder;

        public ControlDesignerDataSeedContributor(ControlDesignerDataSeeder controlDesignerDataSeeder)
        {
            _controlDesignerDataSeeder = controlDesignerDataSeeder;
        }

        public async Task SeedAsync(DataSeedContext context)
        {
            await _controlDesignerDataSeeder.SeedAsync(context);
        }
    }
}
