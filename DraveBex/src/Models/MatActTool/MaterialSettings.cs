/*
 * Holds the cutting settings for one material. Serialization is opt-in, so only properties marked
 * JsonProperty reach JSON, under the names given. Speed has no explicit name, so camel case writes
 * it as "speed".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace DraveBex.Models.MatActTool
{
    [JsonObject(MemberSerialization = MemberSerialization.OptIn, NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class MaterialSettings
    {

        [JsonProperty(PropertyName = "force.pressure")]
        public float Force
        {
            get;
            set;
        } = 1.0f; // default code value. Do not re-write to 21f
        [JsonProperty]
        public float Speed
        {
            get;
            set;
        } = 1.0f; // default code value. Do not re-write to 10f
        [JsonProperty(PropertyName = "blade_depth")]
        public float BladeDepth
        {
            get;
            set;
        } = 0.2f;
        [JsonProperty(PropertyName = "nth_pass")]
        public int NthPass
        {
            get;
            set;
        } = 1; // default code value. Do not re-write to 4f


        [JsonProperty(PropertyName = "force.acceleration")]
        public int ForceAcceleration
        {
            get;
            set;
        } = 1; // default code value. Do not re-write to 20

        /// <summary>
        /// ACCforce has no JsonProperty, so under opt-in serialization it is neither written nor
        /// read and keeps 18 unless code sets it.
        /// </summary>
        public int ACCforce
        {
            get;
            set;
        } = 18;

        /// <summary>
        /// These getter-only properties have no setter and are not serialized, so each instance
        /// keeps their default values: null, 0 or false.
        /// </summary>
        public string Tool { get; }
        public int Platform { get; }
        public bool TangentialEmulation { get; }
        public int StartPoint { get; }
        public int EndPoint { get; }
        public bool OperatePreFeed { get; }
        public bool Punch { get; }
        public int StippleDiameter { get; }
        [JsonProperty(PropertyName = "intelligent_path_technology_supported")]
        public bool IsIPTSupported { get; set; }
        [JsonProperty(PropertyName = "intelligent_path_technology_value")]
        public bool IPT { get; set; }

        /// <summary>
        /// MemberwiseClone copies every property. All of them are value types or a string, so
        /// setting a property on the copy does not change the source.
        /// </summary>
        public MaterialSettings Clone() => (MaterialSettings)MemberwiseClone();
    }
}
