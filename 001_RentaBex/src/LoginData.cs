using System.IO;
using Allalor.Igloo.SaveGame.Serialization;

/// <summary>
/// Stored login details. The layout of the password slot depends on the save version, so ReadBinary
/// branches on it.
/// </summary>
public class LoginData : ISerializable<LoginData>
{
    // In your class you define your datas
    // You can use any C# type that derive either from ISerializable either basic C# type
    public string m_Login;
    public string m_ObfuscatedPassword;
    public int m_WWW_Id;

    // For each new version of your data, increment this method result by one
    public int CurVersion
    {
        get { return 2; }
    }

    // Implement this method to read your datas
    public LoginData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        // There must be one statement for each property in your class
        SerializerValue<string>.Read(aBinReader, out m_Login);

        if (aVersion == 0) // old old
        {
            SerializerValue<string>.Read(aBinReader, out m_ObfuscatedPassword);
            if (!string.IsNullOrEmpty(m_ObfuscatedPassword))
            {
                m_ObfuscatedPassword = ObfuscationUtils.ObfuscateString(m_ObfuscatedPassword, 0);
            }
        }
        else if(aVersion == 1) // old
        {
            // Version 1 records have no password slot, so nothing is read for it and the next
            // value read is the id.
            m_ObfuscatedPassword = string.Empty;
        }
        else
        {
            SerializerValue<string>.Read(aBinReader, out m_ObfuscatedPassword);
        }
        // The id follows the password slot in every version.
        SerializerValue<int>.Read(aBinReader, out m_WWW_Id);

        // Return your objet
        return this;
    }

    // Implement this method to write your datas
    public void WriteBinary(BinaryWriter aBinWriter)
    {
        // There must be one statement to write each propery in your class
        SerializerValue<string>.Write(aBinWriter, m_Login != null ? m_Login : string.Empty);
        SerializerValue<string>.Write(aBinWriter, m_ObfuscatedPassword != null ? m_ObfuscatedPassword : string.Empty);
        SerializerValue<int>.Write(aBinWriter, m_WWW_Id);
    }
}
