using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torveto.Models;
/// <summary>
/// Each JSON key equals its property name, so renaming a C# property keeps the wire format and no
/// naming policy changes the keys. Reference-type properties have no initializers: they stay null
/// when the key is absent from the JSON.
/// </summary>
public class CollectedMessage
{
    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Id")]
    public string Id { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Type")]
    public Torveto.Models.MessageType Type { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Source")]
    public string Source { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("SourceId")]
    public string SourceId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("From")]
    public string From { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("To")]
    public string To { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Subject")]
    public string Subject { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Body")]
    public string Body { get; set; }

    /// <summary>
    /// DateTimeOffset keeps the UTC offset, so OccurredAt and CollectedAt round-trip with their
    /// original offsets.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyNameAttribute("OccurredAt")]
    public System.DateTimeOffset OccurredAt { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("CollectedAt")]
    public System.DateTimeOffset CollectedAt { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Status")]
    public Torveto.Models.MessageStatus Status { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Attachments")]
    public System.Collections.Generic.List<string> Attachments { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Category")]
    public Torveto.Models.MessageCategory Category { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Tags")]
    public System.Collections.Generic.List<string> Tags { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Entities")]
    public System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> Entities { get; set; }

    [System.Text.Json.Serialization.JsonPropertyNameAttribute("Metadata")]
    public System.Collections.Generic.Dictionary<string, string> Metadata { get; set; }
}
