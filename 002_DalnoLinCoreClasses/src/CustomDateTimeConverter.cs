/*
 * Json.NET converter for DateTime in the yyyy-MM-dd form. Reading returns a DateTime the reader
 * has already parsed, maps null or empty to DateTime.MinValue, and parses anything else exactly.
 * Writing drops the time of day.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace DalnoLin.Devices.Classes
{
    /// <summary>
    /// Dates des modèles au format yyyy-MM-dd ; une valeur nulle ou vide se lit DateTime.MinValue
    /// (pas de date d'expiration).
    /// </summary>
    public class CustomDateTimeConverter : JsonConverter
    {
        private const string DateFormat = "yyyy-MM-dd";

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DateTime);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Depending on the reader's date parsing setting, an ISO date string may arrive
            // already parsed; it is returned unchanged, time part included.
            if (reader.Value is DateTime _date)
            {
                return _date;
            }
            string _text = reader.Value?.ToString();
            if (string.IsNullOrEmpty(_text))
            {
                return DateTime.MinValue;
            }
            // Any other layout, such as one that carries a time, throws FormatException.
            return DateTime.ParseExact(_text, DateFormat, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
        }
    }
}
