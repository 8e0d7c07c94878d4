/*
 * Software licence data serialized with Json.NET. UniqueID, LastSynchro and Comments carry
 * JsonIgnore, so they are neither written nor read and must be set in code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace DalnoLin.Core.Classes
{
    public class SoftwareProperties
    {
        [JsonIgnore]
        public string UniqueID { get; set; }

        public string Name { get; set; }
       
        public string SoftwareName { get; set; }        

        public string Email { get; set; }
      
        public string PartnerReference { get; set; }

        [JsonIgnore]
        public DateTime LastSynchro { get; set; }
      
        public DateTime ExpiredDate { get; set; }

        [JsonProperty(ItemConverterType =typeof(StringEnumConverter))]
        public RegistrationType LicenseType { get; set; }

        public LevelType LevelType { get; set; }

        public bool UsePng { get; set; }

        public string PartnerCode { get; set; }  
        [JsonIgnore]
        public string Comments { get; set; }
    }
}
