namespace TelraTia.JsonUtilities
{
    using System;
    using System.Collections;
    using System.IO;

    using Newtonsoft.Json;

    /// <summary>
    /// Writes a JSON <see cref="Hashtable"/> (as <see cref="JSONFile"/> holds it) back to JSON text.
    /// </summary>
    public static class HashtableJsonExtensions
    {
        /// <summary>
        /// The table as a JSON object. Whole numbers are written without a fraction, so that they read back into
        /// int fields.
        /// </summary>
        public static string toJson(this Hashtable hashtable, bool pretty)
        {
            StringWriter text = new StringWriter();
            JsonTextWriter writer = new JsonTextWriter(text);
            writer.Formatting = pretty ? Formatting.Indented : Formatting.None;

            Write(writer, hashtable);

            return text.ToString();
        }

        private static void Write(JsonWriter writer, object value)
        {
            IDictionary table = value as IDictionary;
            if (table != null)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in table)
                {
                    writer.WritePropertyName(Convert.ToString(entry.Key, System.Globalization.CultureInfo.InvariantCulture));
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
                return;
            }

            IList list = value as IList;
            if (list != null)
            {
                writer.WriteStartArray();
                foreach (object item in list)
                {
                    Write(writer, item);
                }
                writer.WriteEndArray();
                return;
            }

            if (value is double)
            {
                double number = (double)value;
                if (Math.Floor(number) == number && Math.Abs(number) < 1e15)
                {
                    writer.WriteValue((long)number);
                }
                else
                {
                    writer.WriteValue(number);
                }
                return;
            }

            writer.WriteValue(value);
        }
    }
}
