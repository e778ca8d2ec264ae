// Stand-in for the audio toolkit's AudioController and AudioObject. No sound is played: each call
// is recorded (Played) with the object it returned, and category volumes are kept.
using System.Collections.Generic;

public class AudioObject
{
    public string audioID;
    public float volume = 1.0f;
    public float delay;
    public float startTime;
    public float pitch = 1.0f;
    public float pan;
}

public static class AudioController
{
    public static readonly List<AudioObject> Played = new List<AudioObject>();

    static readonly Dictionary<string, float> sCategoryVolumes = new Dictionary<string, float>();

    public static AudioObject Play(string audioID)
    {
        return Play(audioID, 1.0f, 0.0f, 0.0f);
    }

    public static AudioObject Play(string audioID, float volume, float delay, float startTime)
    {
        AudioObject ao = new AudioObject();
        ao.audioID = audioID;
        ao.volume = volume;
        ao.delay = delay;
        ao.startTime = startTime;
        Played.Add(ao);
        return ao;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        sCategoryVolumes[name] = volume;
    }

    public static float GetCategoryVolume(string name)
    {
        float volume;
        return sCategoryVolumes.TryGetValue(name, out volume) ? volume : 1.0f;
    }
}
