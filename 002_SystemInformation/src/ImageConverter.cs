/*
 * Json.NET converter that writes an Image as its encoded bytes in the image's own format and reads
 * it back from a base64 string. It applies only when the declared type is exactly Image.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.IO;

namespace SystemInformation
{
    public class ImageConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return Image.FromStream(new MemoryStream(Convert.FromBase64String(
                         (string)reader.Value ?? string.Empty)));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var systemIcon = (Image)value;
            var stream = new MemoryStream();
            systemIcon.Save(stream, systemIcon.RawFormat);
            // Json.NET writes a byte array as a base64 string, which is the form ReadJson decodes.
            writer.WriteValue(stream.ToArray());
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Image);
        }
    }
}
