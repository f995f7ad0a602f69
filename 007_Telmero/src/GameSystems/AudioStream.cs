/*
 * Describes playable audio sources. The abstract base exposes a read-only state that subclasses
 * set through _state and a name that is empty by default. The file-based stream reports its file
 * name both as Name and through GetMediaFilename.
 */
namespace Telmero.GameSystems
{
    public abstract class AudioStream
    {
        protected AudioStreamState _state;
        public AudioStreamState State
        {
            get { return _state; }
        }

        public virtual string Name
        {
            get { return string.Empty; }
        }
    }

    public class FileAudioStream : AudioStream
    {
        private string _filename;

        // Constructor.
        public FileAudioStream(string fileName)
        {
            _filename = fileName;
        }

        public override string Name
        {
            get { return _filename; }
        }
        public string GetMediaFilename()
        {
            return _filename;
        }

    }

}
