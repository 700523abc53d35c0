/*
 * Kinds of schema change. For tables, only Add, Alter and Remove produce SQL in
 * SchemaOperationFactory. Views are dropped on Remove and created or replaced otherwise.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.BusinessFactories;

/// <summary>
/// 结构操作类型
/// </summary>
[Description("结构操作类型")]
public enum SchemaOperationType
{
    [Description("无")]
    None,

    [Description("新增")]
    Add,

    [Description("修改")]
    Alter,

    [Description("删除")]
    Remove,

    [Description("创建视图")]
    View,

    [Description("修改视图")]
    ViewModify
}
