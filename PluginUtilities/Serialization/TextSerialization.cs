/*
 * Lists the text (JSON) and binary (BSON) serialization formats, one option each.
 */
namespace PluginUtilities.Serialization
{
    public enum TextSerializationMethod
    {
        Json
    }

    public enum BinarySerializationMethod
    {
        Bson
    }
}
