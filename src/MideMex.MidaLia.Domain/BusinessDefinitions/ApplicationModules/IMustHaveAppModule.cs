/*
 * Marks entities that must be tied to one application module.
 */
using System;

namespace MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

public interface IMustHaveAppModule
{
    public Guid AppModuleId { get; set; }
}
