/*
 * Json.NET converter for the driver date field. A value already parsed as DateTime passes through
 * unchanged, a null or empty string becomes 1 January 2000, and any other string is parsed as
 * month-day-year separated by hyphens.
 */
using System;

using Newtonsoft.Json;

namespace Cyronor.Base.Abstractions
{
    internal class DateJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            var value = reader.Value;
            switch (value)
            {
                case DateTime dateTOvalue:
                    return dateTOvalue;
                // The cast throws InvalidCastException when the token is neither DateTime, string
                // nor null.
                case var _ when string.IsNullOrEmpty((string)value):
                    return new DateTime(2000, 1, 1);
                default:
                    {
                        var parts = ((string)value ?? "").Split('-');
                        if (parts.Length != 3)
                        {
                            throw new Exception("Illegal DriverDate format");
                        }

                        // The parts are month, day and year, so "03-15-2019" gives 15 March 2019.
                        // A non-numeric part makes int.Parse throw.
                        return new DateTime(int.Parse(parts[2]), int.Parse(parts[0]), int.Parse(parts[1]));
                    }
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Writes the value unchanged, not in the hyphenated form that ReadJson expects.
            writer.WriteValue(value);
        }
    }
}
