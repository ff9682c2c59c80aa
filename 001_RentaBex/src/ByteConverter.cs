/*
 * Converts objects to byte arrays and back with BinaryFormatter. On the way back, the nested
 * binder resolves each serialized type by its name and assembly, and logs any type it cannot find.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class ByteConverter
{
    public static byte[] ObjectToByteArray(object obj)
    {
        // A null input gives null, which ByteArrayToObject maps back to default(T).
        if (obj == null)
            return null;
        var bf = new BinaryFormatter();
        var ms = new MemoryStream();
        bf.Serialize(ms, obj);
        return ms.ToArray();
    }

    public static T ByteArrayToObject<T>(byte[] arrBytes)
    {
        if (arrBytes == null)
        {
            return default(T);
        }
        
        var memStream = new MemoryStream();
        var binForm = new BinaryFormatter
        {
            Binder = new PreMergeToMergedDeserializationBinder()
        };
        
        memStream.Write(arrBytes, 0, arrBytes.Length);
        // Rewinds the stream after writing, so Deserialize reads from the first byte.
        memStream.Seek(0, SeekOrigin.Begin);
        var obj = binForm.Deserialize(memStream);

        // Throws InvalidCastException if the stored object is not a T.
        return (T)obj;
    }

    private sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            System.Type typeToDeserialize = System.Type.GetType($"{typeName}, {assemblyName}");
            
            // Logs the missing type but still returns null to the formatter.
            if (typeToDeserialize == null)
            {
                Debug.LogError($"ByteConverter - Unable to find type: {typeName}, in assembly : {assemblyName}");
            }

            return typeToDeserialize;
        }
    }
}
