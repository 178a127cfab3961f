// Stand-in for CoreAudioApi's audio sessions (outside library, not available): the audio sessions of the
// default output device, each with its process, state, mute and volume. No audio device is reached here, so
// the enumerator finds no sessions.
namespace CoreAudioApi;

public sealed class AudioSession
{
    public uint ProcessId { get; init; }

    public AudioSessionState State { get; init; }

    public bool IsMuted { get; init; }

    /// <summary>Volume from 0 to 100.</summary>
    public float? Volume { get; set; }
}

public static class AudioSessionEnumerator
{
    public static IEnumerable<AudioSession> GetSessions() => [];
}
