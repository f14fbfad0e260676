using Newtonsoft.Json;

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
}
