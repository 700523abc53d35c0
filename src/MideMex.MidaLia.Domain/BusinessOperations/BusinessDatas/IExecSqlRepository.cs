/*
 * Runs stored procedures by name with a parameter list, returning either the result set as a
 * DataTable or a string-keyed dictionary.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using MideMex.MidaLia.BusinessOperations.StoredProcedures;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

public interface IExecSqlRepository : ITransientDependency
{
    Task<DataTable> ExecQueryStoredProcedure(string storedProcedureName, List<ParameterEto> parameters);
    Task<Dictionary<string, object>> ExecStoredProcedure(string storedProcedureName, List<ParameterEto> parameters);
}
