using LorreTro.Manager.Interfaces.Optimizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LorreTro.Optimizer.Service
{
    /// <summary>
    /// A request to the Optimizer's main pipe, one JSON line: the action (by its name, or number)
    /// and its data, the JSON text the action's handler reads (e.g. {"Action":"SetHost","Data":"{...}"}).
    /// </summary>
    public class PipeQuery
    {
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() }
        };

        public ActionType Action { get; set; }

        public string Data { get; set; }

        /// <summary>
        /// Throws a JsonException for text that is no query.
        /// </summary>
        public static PipeQuery Deserialize(string text)
        {
            return JsonConvert.DeserializeObject<PipeQuery>(text, JsonSettings);
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, JsonSettings);
        }
    }
}
