/*
 * Contract for schema work against a data source chosen by ID: applying table and view operations,
 * listing tables, views and stored procedures by a name argument, and reading their fields or
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessOperations.SchemaOperations;

public interface ISchemaOperationFactory
{
    #region 表和视图

    /// <summary>
    /// Every member takes the target data source ID as its last argument.
    /// </summary>
    Task TableOperation(TableOperation tableOperation, Guid dataSourceId);

    Task ViewOperation(ViewOperation viewOperation, Guid dataSourceId);

    Task<List<string>> GetAllViews(string name, Guid dataSourceId);

    Task<List<FieldOperation>> GetViewFields(string name, Guid dataSourceId);

    Task<List<string>> GetAllTables(string name, Guid dataSourceId);

    Task<List<FieldOperation>> GetTableFields(string name, Guid dataSourceId);


    #endregion


    #region 存储过程

    Task<List<string>> GetAllProcedures(string name, Guid dataSourceId);
    Task<List<DefinitionParameter>> GetProcedureParameters(string name, Guid dataSourceId);


    #endregion

   
}
