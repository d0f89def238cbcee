/*
 * Saves one object of a caller-chosen type as XML at FilePath and loads it back with
 * XmlSerializer. Save replaces the file's contents, and Load returns null when no file exists
 * there yet. FilePath can be changed after construction, so later calls follow the new path.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Installer.Client.Core.Helpers;

namespace Installer.Client.Core.ApplicationStorage;

public class ApplicationFileRepository
{
    public ApplicationFileRepository(string filePath)
    {
        FilePath = filePath ?? throw new ArgumentNullException(nameof(filePath));
    }

    public string FilePath { get; set; }

    public void Save<T>(T data)
        where T : class, new()
    {
        SerializeToXmlFile<T>(data, FilePath);
    }

    /// <summary>
    /// A file that exists but holds unreadable XML makes the serializer throw rather than return
    /// null.
    /// </summary>
    public T? Load<T>()
        where T : class, new()
    {
        return File.Exists(FilePath) ? DeserializeFromXmlFile<T>(FilePath) : null;
    }


    private static T? DeserializeFromXmlFile<T>(string fileName)
        where T : class, new()
    {
        var serializer = new XmlSerializer(typeof(T));
        using var reader = new StreamReader(fileName);
        return serializer.Deserialize(reader) as T;
    }

    private static void SerializeToXmlFile<T>(T instance, string fileName)
        where T : class, new()
    {
        var serializer = new XmlSerializer(typeof(T));
        using var writer = new StreamWriter(fileName);
        serializer.Serialize(writer, instance);
    }
}
