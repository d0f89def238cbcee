/*
 * XML file serialization helpers. Reading opens the file with FileShare.ReadWrite, so it still
 * works while another handle has the file open for writing; writing replaces the file's contents.
 */
using System.IO;
using System.Xml.Serialization;

namespace Installer.Client.Core.Helpers;

public static class XmlSerializeHelper
{
    public static T? DeserializeFromXmlFile<T>(string fileName)
        where T : class, new()
    {
        var serializer = new XmlSerializer(typeof(T));
        using var reader = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        return serializer.Deserialize(reader) as T;
    }

    public static void SerializeToXmlFile<T>(T instance, string fileName)
        where T : class, new()
    {
        var serializer = new XmlSerializer(typeof(T));
        using var writer = new StreamWriter(fileName);
        serializer.Serialize(writer, instance);
    }
}
