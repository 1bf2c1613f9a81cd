/*
 * Models one collected message with sender, recipient, subject, body, attachments, status,
 * timestamps and source identifiers, plus the category, tags and entities also found on
 * AnalysisResult. Explicit JSON names pin each key to its property's exact spelling, so a
 * camel-case naming policy does not rename them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torveto.Models;
public class CollectedMessage
{
    [JsonPropertyName("Id")]
    public string Id { get; set; }

    [JsonPropertyName("Type")]
    public MessageType Type { get; set; }

    [JsonPropertyName("Source")]
    public string Source { get; set; }

    [JsonPropertyName("SourceId")]
    public string SourceId { get; set; }

    [JsonPropertyName("From")]
    public string From { get; set; }

    [JsonPropertyName("To")]
    public string To { get; set; }

    [JsonPropertyName("Subject")]
    public string Subject { get; set; }

    [JsonPropertyName("Body")]
    public string Body { get; set; }

    /// <summary>
    /// OccurredAt and CollectedAt are DateTimeOffset, so serialized times keep their offset.
    /// </summary>
    [JsonPropertyName("OccurredAt")]
    public DateTimeOffset OccurredAt { get; set; }

    [JsonPropertyName("CollectedAt")]
    public DateTimeOffset CollectedAt { get; set; }

    [JsonPropertyName("Status")]
    public MessageStatus Status { get; set; }

    [JsonPropertyName("Attachments")]
    public List<string> Attachments { get; set; }

    [JsonPropertyName("Category")]
    public MessageCategory Category { get; set; }

    [JsonPropertyName("Tags")]
    public List<string> Tags { get; set; }

    [JsonPropertyName("Entities")]
    public Dictionary<string, List<string>> Entities { get; set; }

    [JsonPropertyName("Metadata")]
    public Dictionary<string, string> Metadata { get; set; }
}
