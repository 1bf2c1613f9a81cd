namespace Torveto;

/// <summary>
/// UI text. The Chinese source strings are the app's language, so a source string is its own text.
/// </summary>
public static class L
{
    public static string Text(string source) => source;

    public static string TextFormat(string format, params object[] args) => string.Format(Text(format), args);
}
