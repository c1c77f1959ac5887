namespace Sysabex.Utilities.Licensing.ObjectModel
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using SmartAssembly;

    /// <summary>
    /// Defines static serialization methods.
    /// </summary>
    [DoNotObfuscateType]
    [DoNotPruneType]
    internal static class Serializer
    {
        /// <summary>
        /// Serializes the object.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="obj">The obj.</param>
        /// <returns>Serialized object.</returns>
        public static string SerializeObject<T>(T obj) where T : class
        {
            string result = string.Empty;

            // A null object gives an empty string, which DeserializeObject turns back into null.
            if (obj == null)
            {
                result = string.Empty;
            }
            else
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // Known types come from the KnownType attributes on T, so only types listed in
                    // those GetTypes methods survive a round trip.
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    serializer.WriteObject(memoryStream, obj);

                    memoryStream.Position = 0;

                    // StreamReader detects the UTF-8 encoding the serializer writes by default.
                    using (StreamReader reader = new StreamReader(memoryStream))
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deserializes the specified xml content to a specified object - of type <c>T</c>.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        /// <param name="xml">The xml to deserialize.</param>
        /// <returns>Deserialized T-object.</returns>
        public static T DeserializeObject<T>(string xml) where T : class
        {
            T result = default(T);

            if (string.IsNullOrEmpty(xml))
            {
                result = default(T);
            }
            else
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The text is encoded as UTF-8 before reading; an XML declaration naming
                    // another encoding is not applied here.
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(xml);
                    memoryStream.Write(data, 0, data.Length);
                    memoryStream.Position = 0;

                    var obj = new DataContractSerializer(typeof(T)).ReadObject(memoryStream);
                    // A root of the wrong type gives null instead of an exception, but malformed
                    // XML still throws.
                    result = obj as T;
                }
            }

            return result;
        }
    }
}
