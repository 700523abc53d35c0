/*
 * Database engines a data source definition can name: MySQL, MSSQL or PostgreSQL.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

/// <summary>
/// 数据库类型
/// </summary>
[Description("数据库类型")]
public enum DataBaseType
{
    MySQL,

    MSSQL,

    PostgreSQL
}
