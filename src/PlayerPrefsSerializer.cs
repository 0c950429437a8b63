/*
 * Stores serializable objects in PlayerPrefs by binary-formatting them and saving the bytes as a
 * Base64 string under a key. The Load methods reverse this.
 */
using System.Runtime.Serialization.Formatters.Binary;

using System;
using System.IO;
using UnityEngine;

public class PlayerPrefsSerializer
{
    public static BinaryFormatter bf = new BinaryFormatter();

    public static void Save(string prefKey, object serializableObject)
    {
        MemoryStream memoryStream = new MemoryStream();
        bf.Serialize(memoryStream, serializableObject);
        string prefValue = Convert.ToBase64String(memoryStream.ToArray());
        PlayerPrefs.SetString(prefKey, prefValue);        
    }

    public static object Load(string prefKey) 
    {
        string dataString = PlayerPrefs.GetString(prefKey, string.Empty);
        
        // A missing key or an empty stored string returns null without trying to deserialize.
        if (dataString == string.Empty)
        {
            return null;
        }
        
        MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dataString));
        return bf.Deserialize(memoryStream);
    }

    public static object Load<T>(string prefKey)
    {
        // The generic overload checks for the key itself, returns default(T) when the key is
        // absent and casts the deserialized object to T.
        if (!PlayerPrefs.HasKey(prefKey))
        {
            return default(T);
        }

        string dataString = PlayerPrefs.GetString(prefKey);
        MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dataString));
        T data = (T)bf.Deserialize(memoryStream);        
        return data;
    }
}
