using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DevilLink2.Persistence
{
    /// <summary>
    /// Converts save data to and from JSON text.
    /// </summary>
    public interface ISaveCodec
    {
        string Encode(SaveData data);
        DecodedSave Decode(string json);
    }

    /// <summary>
    /// Save data as Newtonsoft JSON. A newer schema throws UnsupportedSaveVersionException, an older
    /// one (or none) is upgraded and flagged for rewrite, and anything unreadable throws
    /// SaveFormatException, never a Newtonsoft exception.
    /// </summary>
    public sealed class JsonSaveCodec : ISaveCodec
    {
        public string Encode(SaveData data) => JsonConvert.SerializeObject(data ?? throw new ArgumentNullException(nameof(data)), Formatting.Indented);
        public DecodedSave Decode(string json)
        {
            JObject document;
            try
            {
                // Dates stay strings until ToObject, so their offsets survive the parse.
                using (var reader = new JsonTextReader(new StringReader(json ?? "")) { DateParseHandling = DateParseHandling.None })
                    document = JToken.ReadFrom(reader) as JObject;
            }
            catch (JsonException error) { throw new SaveFormatException("Save is not valid JSON.", error); }
            if (document == null) throw new SaveFormatException("Save holds no document.");
            try
            {
                // A missing version is the oldest schema, since SaveData itself defaults to the current one.
                int version = document["SchemaVersion"] == null ? 0 : document.Value<int>("SchemaVersion");
                if (version > SaveData.CurrentVersion) throw new UnsupportedSaveVersionException(version.ToString());
                SaveData data = document.ToObject<SaveData>() ?? throw new SaveFormatException("Save holds no document.");
                data.SchemaVersion = version;
                return version < SaveData.CurrentVersion ? new DecodedSave(SaveDataMigration.Upgrade(data), true) : new DecodedSave(SaveDataValidator.Normalize(data), false);
            }
            catch (Exception error) when (error is JsonException || error is FormatException || error is InvalidCastException || error is OverflowException || error is ArgumentException || error is NullReferenceException)
            {
                throw new SaveFormatException("Save fields are malformed.", error);
            }
        }
    }
}
