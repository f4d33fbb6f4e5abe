// Stand-in for the audio engine's handle types (written for this project from the mod's callers).
namespace FMOD.Studio {
    // The plain handle Audio.Play returns: the event path that was played.
    public class EventInstance {
        public string Path;
        public EventInstance(string path) { Path = path; }
        public override string ToString() => Path;
    }
}
