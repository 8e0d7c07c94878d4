/*
 * Reads every JSON object it handles into a new TemplateItem, whatever its fields.
 */
using Newtonsoft.Json.Linq;
using System;

namespace DalnoLin.Core.Classes
{
    public class JsonTemplateItemConverter : JsonCreationConverter<TemplateItem>
    {
          
        protected override TemplateItem Create(Type objectType, JObject jsonObject)
        {
            return new TemplateItem();
        }

       
    }
}
