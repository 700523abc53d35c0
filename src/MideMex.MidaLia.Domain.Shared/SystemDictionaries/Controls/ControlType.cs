/*
 * Form control kinds a page field can use: primary key, text, multi-line and rich-text inputs,
 * integer and number inputs, date-time pickers, switches, tree and list selections, related
 * objects, page series, definitions, references, and user, department or business pickers.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.Controls;

/// <summary>
/// 控件类型
/// </summary>
[Description("控件类型")]
public enum ControlType
{
    [Description("主键")]
    PrimaryKey,

    [Description("文本框")]
    Text,

    [Description("多行文本")]
    TextArea,

    [Description("富文本")]
    RichText,

    [Description("树形选择")]
    TreeSelect,

    [Description("整数")]
    Int,

    [Description("选择")]
    Select,

    [Description("数字")]
    NumberInput,

    [Description("日期时间")]
    DateTimePicker,

    [Description("开关")]
    Switch,

    [Description("关联对象")]
    RelatedObject,

    [Description("页面系列")]
    PageSeries,

    [Description("定义选择")]
    Definition,

    [Description("引用")]
    Reference,

    [Description("用户选择")]
    UserSelect,

    [Description("部门选择")]
    DepartmentSelect,

    [Description("业务选择")]
    BusinessSelect
}
