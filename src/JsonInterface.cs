using Newtonsoft.Json;

namespace UnityJsonInterface
{
    /// <summary>
    /// JSON to objects, handed on to Newtonsoft.Json.
    /// </summary>
    public class JsonInterface
    {
        /// <summary>
        /// Throws JsonException when the text is not JSON of that shape.
        /// </summary>
        public T ToObject<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text);
        }
    }
}
