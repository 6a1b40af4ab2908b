/*
 * Newtonsoft.Json serializer subtype that adds no settings or overrides of its own.
 */
using ApiModel;
using Newtonsoft.Json;

namespace ApiModel.Api
{
    class ApiOutSerializer : JsonSerializer
    {
        public ApiOutSerializer()
        {
        }
    }
}
