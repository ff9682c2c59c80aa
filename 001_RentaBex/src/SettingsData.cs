/*
 * Player settings serialized value by value in a fixed order, currently at version 3. ReadBinary
 * accepts older layouts: values added at versions 1, 2 and 3 are read only when the stored version
 * has them and otherwise get defaults, while WriteBinary always writes the newest layout.
 */
using System.IO;

using Allalor.Igloo.SaveGame;
using Allalor.Igloo.SaveGame.Serialization;


public class SettingsData : ISerializable<SettingsData>
{
    public float m_MusicVolume;
    public float m_SFXVolume;
    public int m_Language = 0;
    public bool m_Notification;
    public bool m_HasManualChangedQuality = false;
    public int m_Quality;
    public bool m_FTUE = false;
    public bool m_MeepleBounce;
    public bool m_InGameAutoZoom = false;
    public int m_MeepleOutline;
    public int m_AnimationSpeed = 0;

    public SettingsData()
    {}

    public int CurVersion
    {
        get
        {
            return 3;
        }
    }
    
    public SettingsData ReadBinary(BinaryReader aBinReader, int aVersion)
    {
        SerializerValue<float>.Read(aBinReader, out m_MusicVolume);
        SerializerValue<float>.Read(aBinReader, out m_SFXVolume);
        SerializerValue<int>.Read(aBinReader, out m_Language);
        SerializerValue<bool>.Read(aBinReader, out m_Notification);

        // The fifth slot holds a quick-animation flag; it is always read to keep the stream
        // aligned, but only versions below 3 turn it into a speed (true gives 1, false gives 0).
        // WriteBinary fills that slot with UseFullAnimation.
        bool isQuickAnimation = false;
        SerializerValue<bool>.Read(aBinReader, out isQuickAnimation);
        if (aVersion < 3)
            m_AnimationSpeed = isQuickAnimation ? 1 : 0;


        SerializerValue<bool>.Read(aBinReader, out m_HasManualChangedQuality);
        SerializerValue<int>.Read(aBinReader, out m_Quality);
        SerializerValue<bool>.Read(aBinReader, out m_FTUE);
        if(aVersion >= 1)
        {
            SerializerValue<bool>.Read(aBinReader, out m_MeepleBounce);
        }
        else
        {
            m_MeepleBounce = true;
        }
        if (aVersion >= 2)
        {
            SerializerValue<bool>.Read(aBinReader, out m_InGameAutoZoom);
        }
        else
        {
            // Before version 2, auto zoom follows UseFullAnimation, which reads the speed already
            // derived from the legacy flag.
            m_InGameAutoZoom = UseFullAnimation;
        }
        if (aVersion >= 3)
        {
            SerializerValue<int>.Read(aBinReader, out m_MeepleOutline);
            SerializerValue<int>.Read(aBinReader, out m_AnimationSpeed);
        }
        else
        {
            // Before version 3 the outline defaults to 1, and the animation speed keeps the value
            // taken from the legacy flag.
            m_MeepleOutline = 1;
        }

        return this;
    }

    public void WriteBinary(BinaryWriter aBinWriter)
    {
        SerializerValue<float>.Write(aBinWriter, m_MusicVolume);
        SerializerValue<float>.Write(aBinWriter, m_SFXVolume);
        SerializerValue<int>.Write(aBinWriter, m_Language);
        SerializerValue<bool>.Write(aBinWriter, m_Notification);
        SerializerValue<bool>.Write(aBinWriter, UseFullAnimation);
        SerializerValue<bool>.Write(aBinWriter, m_HasManualChangedQuality);
        SerializerValue<int>.Write(aBinWriter, m_Quality);
        SerializerValue<bool>.Write(aBinWriter, m_FTUE);
        SerializerValue<bool>.Write(aBinWriter, m_MeepleBounce);
        SerializerValue<bool>.Write(aBinWriter, m_InGameAutoZoom);
        SerializerValue<int>.Write(aBinWriter, m_MeepleOutline);
        SerializerValue<int>.Write(aBinWriter, m_AnimationSpeed);
    }

    public bool UseFullAnimation
    {
        get { return m_AnimationSpeed != 0; }
    }
    /// <summary>
    /// Speed 0 gives 1.0, any other speed gives (speed - 1) / 3, e.g. 1 gives 0 and 4 gives 1.
    /// </summary>
    public float NormalizedAnimationSpeed
    {
        get
        {
            if (m_AnimationSpeed == 0)
                return 1.0f;
            return ((float)m_AnimationSpeed - 1.0f) / 3.0f;
        }
    }
    /// <summary>
    /// Speed 0 gives a factor of 4; any other speed is used as the factor unchanged.
    /// </summary>
    public float AnimationSpeedFactor
    {
        get
        {
            if (m_AnimationSpeed == 0)
                return 4.0f;
            return (float)m_AnimationSpeed;
        }
    }
}
