namespace Torveto.Models;

public enum MessageType
{
    Unknown = 0,
}

public enum MessageStatus
{
    Unknown = 0,
}

public enum MessageCategory
{
    Unknown = 0,
}
