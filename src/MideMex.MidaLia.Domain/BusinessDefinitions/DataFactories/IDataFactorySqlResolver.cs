/*
 * Contract for turning a SqlStructure into SQL text asynchronously.
 */
using System.Threading.Tasks;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public interface IDataFactorySqlResolver
{
    Task<string> BuildSqlAsync(SqlStructure sqlStructure);
}
