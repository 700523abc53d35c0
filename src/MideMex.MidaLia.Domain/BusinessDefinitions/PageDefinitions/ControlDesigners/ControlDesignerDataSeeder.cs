/*
 * Loads the control designer catalogue from a JSON file embedded in this assembly. It inserts only
 * the designers whose Code is not already in the repository, so repeated seeding adds just new
 * entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners
{
    public class ControlDesignerDataSeeder : ITransientDependency
    {
        private readonly IRepository<ControlDesigner, Guid> _controlDesignerRepository;
        private readonly IGuidGenerator _guidGenerator;

        public ControlDesignerDataSeeder(IRepository<ControlDesigner, Guid> controlDesignerRepository, IGuidGenerator guidGenerator)
        {
            _controlDesignerRepository = controlDesignerRepository;
            _guidGenerator = guidGenerator;
        }

        public async Task SeedAsync(DataSeedContext context)
        {
            var assembly = Assembly.GetExecutingAssembly();
            // The manifest name is the namespace plus the file name. If the embedded file is
            // renamed or moved, GetManifestResourceStream returns null.
            var resourceName = "MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners.ControlDesigner.json";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (var reader = new StreamReader(stream))
                {
                    var json = await reader.ReadToEndAsync();
                    var controlDesigners = JsonConvert.DeserializeObject<List<ControlDesigner>>(json);

                    var existingControlDesigners = await _controlDesignerRepository.GetQueryableAsync();
                    // Matching is by Code only, so a designer that is already stored keeps its
                    // stored fields even if the JSON has changed. This filter is lazy and is
                    // evaluated during the loop.
                    var newControlDesigners = controlDesigners.Where(controlDesigner => existingControlDesigners.All(a => a.Code != controlDesigner.Code));

                    foreach (var controlDesigner in newControlDesigners)
                    {
                        // Ids come from IGuidGenerator rather than from the JSON, for the designer
                        // and for each of its parameters, before insertion.
                        controlDesigner.SetGuidForId(_guidGenerator.Create());
                        foreach (var controlParameter in controlDesigner.ControlParameters)
                        {
                            controlParameter.SetGuidForId(_guidGenerator.Create());
                        }
                        await _controlDesignerRepository.InsertAsync(controlDesigner);
                    }
                };
            };
        }
    }
}
