/*
 * Holds one dictionary built from an enum: its title, code and namespace. It also has an item list
 * that starts empty, for the builder to fill.
 */
using System.Collections.Generic;

namespace MideMex.MidaLia.BusinessBase.SysDictioneries;

public class SysDictionary(string title, string code, string nameSpace)
{
    public string Title { get; set; } = title;
    public string Code { get; set; } = code;
    public string NameSpace { get; set; } = nameSpace;
    public List<SysDictionaryItem> SysDictionaryItems { get; set; } = new();
}
