// Stand-in for CoreAudioApi's AudioSessionState (outside library, not available): the state of an audio
// session.
namespace CoreAudioApi;

public enum AudioSessionState
{
    AudioSessionStateInactive,
    AudioSessionStateActive,
    AudioSessionStateExpired
}
