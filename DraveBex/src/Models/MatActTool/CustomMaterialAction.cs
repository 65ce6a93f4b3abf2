/*
 * Stores custom material actions as a dictionary from key to settings, plus a Parent string. The
 * dictionary has deep Clone methods and its own JSON converter. The converter writes Parent under
 * "parent" next to the entries in one flat JSON object, so on reading, every other key becomes an
 * entry. Cloning copies each CustomMaterialAction and its MaterialSettings, so changing a copy
 * leaves the source unchanged.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace DraveBex.Models.MatActTool
{
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class CustomMaterialAction
    {
        [JsonRequired]
        public MaterialSettings Custom
        {
            get;
            set;
        }
        public CustomMaterialAction Clone() => new CustomMaterialAction { Custom = Custom.Clone() };
    }

    [JsonConverter(typeof(CustomMaterialActionsJsonConverter))]
    public class CustomMaterialActions : Dictionary<string, CustomMaterialAction>
    {
        [JsonRequired]
        public string Parent
        {
            get;
            set;
        }
        public CustomMaterialActions Clone()
        {
            var toReturn = new CustomMaterialActions { Parent = Parent };

            foreach (var keyValuePair in this)
            {
                toReturn.Add(keyValuePair.Key, keyValuePair.Value.Clone());
            }

            return toReturn;
        }
    }


    //Serialize <see cref="CustomMaterialActions"/> parameters
    public class CustomMaterialActionsJsonConverter : JsonConverter<CustomMaterialActions>
    {
        /// <summary>
        /// The key "parent" is reserved: on read it fills Parent, and on write it is set before any
        /// entry, so JObject.Add of an entry with that key would throw.
        /// </summary>
        private const string parentField = "parent";

        public override CustomMaterialActions ReadJson(JsonReader reader, Type objectType, CustomMaterialActions existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // When an existingValue is given, entries are added to it; a key it already holds
            // makes Add throw.
            CustomMaterialActions restoredValue = existingValue ?? new CustomMaterialActions();

            foreach (var keyValuePair in (JObject)JToken.ReadFrom(reader))
            {
                switch (keyValuePair.Key)
                {
                    case parentField:
                        restoredValue.Parent = (string)keyValuePair.Value;
                        break;
                    default:
                        restoredValue.Add(keyValuePair.Key, keyValuePair.Value.ToObject<CustomMaterialAction>());
                        break;
                }

            }

            return restoredValue;
        }

        public override void WriteJson(JsonWriter writer, CustomMaterialActions value, JsonSerializer serializer)
        {
            var json = new JObject();

            // A null value is written as an empty JSON object.
            if (value != null)
            {
                json[parentField] = value.Parent;

                foreach (var keyValuePair in value)
                {
                    json.Add(keyValuePair.Key, JObject.FromObject(keyValuePair.Value));
                }
            }

            json.WriteTo(writer);
        }
    }
}
