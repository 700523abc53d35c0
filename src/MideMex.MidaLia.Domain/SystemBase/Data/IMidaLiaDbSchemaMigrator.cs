/*
 * Contract for applying database schema migrations asynchronously, with no arguments or result.
 */
using System.Threading.Tasks;

namespace MideMex.MidaLia.SystemBase.Data;

public interface IMidaLiaDbSchemaMigrator
{
    Task MigrateAsync();
}
