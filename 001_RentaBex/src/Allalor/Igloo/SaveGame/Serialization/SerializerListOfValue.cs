using System.Collections.Generic;
using System.IO;

namespace Allalor.Igloo.SaveGame.Serialization
{
    /// <summary>
    /// Reads and writes a list of basic values: an int count, then each value through
    /// SerializerValue. A null list is written with count -1 and read back as null.
    /// </summary>
    public static class SerializerListOfValue<TList, TValue> where TList : class, ICollection<TValue>, new()
    {
        public static void Read(BinaryReader aBinReader, out TList aList)
        {
            int count = aBinReader.ReadInt32();
            if (count < 0)
            {
                aList = null;
                return;
            }

            aList = new TList();
            for (int i = 0; i < count; i++)
            {
                TValue value;
                SerializerValue<TValue>.Read(aBinReader, out value);
                aList.Add(value);
            }
        }

        public static void Write(BinaryWriter aBinWriter, TList aList)
        {
            if (aList == null)
            {
                aBinWriter.Write(-1);
                return;
            }

            aBinWriter.Write(aList.Count);
            foreach (TValue value in aList)
            {
                SerializerValue<TValue>.Write(aBinWriter, value);
            }
        }
    }
}
