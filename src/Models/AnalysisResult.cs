/*
 * Carries one analysis outcome: category, confidence, tags, and entity strings grouped under
 * string keys.
 */
using System.Collections.Generic;

namespace Torveto.Models;
public class AnalysisResult
{
    public MessageCategory Category { get; set; }

    public double Confidence { get; set; }

    public List<string> Tags { get; set; }

    public Dictionary<string, List<string>> Entities { get; set; }
}
