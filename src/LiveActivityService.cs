/*
 * Forwards live activity start, update and end calls to natively linked entry points, passing each
 * call's fields as one JSON string built by Json.
 */
using System.Runtime.InteropServices;

namespace Torveto
{
    // 灵动岛（WidgetKit + ActivityKit）桥接。
    public static class LiveActivityService
    {
        /// <summary>
        /// "__Internal" binds to symbols linked into the app binary itself. Each entry point
        /// returns the native side's success flag, which the public methods hand back unchanged.
        /// </summary>
        [DllImport("__Internal", EntryPoint = "torveto_live_activity_start")]
        static extern bool NativeStart(string json);

        [DllImport("__Internal", EntryPoint = "torveto_live_activity_update")]
        static extern bool NativeUpdate(string json);

        [DllImport("__Internal", EntryPoint = "torveto_live_activity_end")]
        static extern bool NativeEnd(string id, string json);

        public static bool Supported
        {
            get => true;
        }

        /// <summary>
        /// A null progress is written as a JSON null rather than left out.
        /// </summary>
        public static bool Start(string id, string title, string subtitle, string kind, double? progress)
            => NativeStart(Json(id, title, subtitle, kind, progress));

        public static bool Update(string id, string title, string subtitle, string kind, double? progress)
            => NativeUpdate(Json(id, title, subtitle, kind, progress));

        /// <summary>
        /// End sends the id twice: once as its own argument and once inside the JSON.
        /// </summary>
        public static bool End(string id, string title, string subtitle, string kind, double? progress)
            => NativeEnd(id, Json(id, title, subtitle, kind, progress));

        /// <summary>
        /// One JSON object with the fields the native side reads; non-ASCII text is kept as is.
        /// </summary>
        static string Json(string id, string title, string subtitle, string kind, double? progress)
            => System.Text.Json.JsonSerializer.Serialize(
                new { id, title, subtitle, kind, progress },
                new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}
