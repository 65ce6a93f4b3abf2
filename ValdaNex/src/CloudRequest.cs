/*
 * Builds a JSON request body holding authentication and a named method with parameters. It
 * serializes with snake_case names, omits nulls and escapes non-ASCII characters, so methodName is
 * written as method_name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ValdaNex
{
    public class CloudRequest
    {
        public Authentication authentication { get; set; }
        public Method method { get; set; }

        public class Authentication
        {
            public string id { get; set; }
            public string password { get; set; }
        }
                
        public class Method
        {
            public string methodName { get; set; }
            public CoudRequestMethodParameters parameters { get; set; }
        }
        
        public CloudRequest(string methodName, CoudRequestMethodParameters parameters, bool token = true)
        {
            authentication = new Authentication { id = "YOUR_API_ID"};
            method = new Method { methodName = methodName, parameters = parameters };

            // The random token goes into the parameters only when they exist; token defaults to
            // true.
            if (token && parameters != null)
                method.parameters.Add("token", CloudUtils.GenerateUuid(16));
        }


        static JsonSerializerSettings serializerSettings = new JsonSerializerSettings()
        {
            NullValueHandling = NullValueHandling.Ignore,
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
            ContractResolver = new DefaultContractResolver
            {
                NamingStrategy = new SnakeCaseNamingStrategy()
            }
        };

        public override string ToString()
        {
            // The value from CreatePw(0) is placed in the JSON first, then every occurrence of it
            // is replaced by GetHexSha1 of the full serialized text, so that digest covers the
            // whole body; the property keeps the CreatePw value afterwards.
            authentication.password = CloudUtils.CreatePw(0);

            var data = JsonConvert.SerializeObject(this, serializerSettings);

            return data.Replace(authentication.password, CloudUtils.GetHexSha1(data));
        }
    }
}
