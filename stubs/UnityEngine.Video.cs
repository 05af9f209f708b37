// Stand-in for UnityEngine.Video: a clip is a length in seconds (the placeholder files in
// Resources hold only that number); the player prepares, then plays for the clip's length in real
// time. Nothing is shown.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public double length;
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        float playStarted;
        bool playing;

        public bool isPrepared { get; private set; }
        public bool isPlaying => playing && clip != null && Time.unscaledTime - playStarted < clip.length;

        public void Prepare() => isPrepared = clip != null;

        public void Play()
        {
            playing = true;
            playStarted = Time.unscaledTime;
        }
    }
}
