/*
 * Json.NET converter that writes any value as its ToString text and cannot read. CanConvert
 * accepts every type, so it applies wherever it is attached. CanRead is false, so the serializer
 * does not call ReadJson.
 */
using Newtonsoft.Json;
using System;

namespace ValdaNex
{
    public class ToStringJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }

        public override bool CanRead => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
