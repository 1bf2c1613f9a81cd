using System.Collections.Generic;

namespace Torveto.Models;
/// <summary>
/// Without name attributes, its JSON keys follow the serializer options' naming policy.
/// </summary>
public class AnalysisResult
{
    public Torveto.Models.MessageCategory Category { get; set; }

    public double Confidence { get; set; }

    public System.Collections.Generic.List<string> Tags { get; set; }

    public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> Entities { get; set; }
}
