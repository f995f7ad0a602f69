// Stand-in for the outside OggVorbis player library (see VorbisPlayer.cs).
namespace OggVorbisPlayer
{
    /// <summary>
    /// State of an audio stream. The game's code holds it but names no state.
    /// </summary>
    public enum AudioStreamState
    {
    }
}
