/*
 * Holds one SQL statement for a table, with optional named parameters and a slot for a key the
 * statement generates.
 */
using System.Collections.Generic;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;
// 定义SQL命令信息类
public class SqlCommandInfo
{
    public required string TableName { get; set; }
    public required string Sql { get; set; }
    public Dictionary<string, object>? Parameters { get; set; }
    public object? GeneratedKey { get; set; }
}
