namespace MideMex.MidaLia.BusinessEngines;

/// <summary>
/// 业务节点的操作
/// </summary>
public class NodeOperation
{
}

/// <summary>
/// 业务节点链接的条件
/// </summary>
public class BusinessLinkWhere
{
}
