/*
 * Base for read-only JSON converters: a subclass's Create picks the instance to build from the
 * loaded object, and the serializer fills its properties. Writing throws.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace DalnoLin.Core.Classes
{
    public abstract class JsonCreationConverter<T> : JsonConverter
    {
        protected abstract T Create(Type objectType, JObject jsonObject);

        public override bool CanConvert(Type objectType)
        {
            return typeof(T).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first, so Create can inspect its fields and the same
            // content can be replayed into Populate.
            JObject jsonObject = JObject.Load(reader);
            T target = Create(objectType, jsonObject);
            // An object of a kind that Create does not know is read as null and not populated.
            if (target == null)
            {
                return null;
            }
            serializer.Populate(jsonObject.CreateReader(), target);

            return target;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
