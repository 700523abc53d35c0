/*
 * HTTP methods a request can use. Unlike most enums here, these members carry no Description
 * attributes.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.DataInteractionCenters;

/// <summary>
/// 请求方式
/// </summary>
[Description("请求方式")]
public enum RequestType
{
    GET,

    POST,

    PUT,

    DELETE
}
