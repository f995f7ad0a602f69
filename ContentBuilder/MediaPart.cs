using System.IO;
using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// One track of the content's own music: the silent placeholder track.
        /// </summary>
        private void Add00MediaPart()
        {
            string track = Path.Combine(Path.GetDirectoryName(typeof(ContentSet).Assembly.Location), "Silence.ogg");
            Add<Music>("Music.Silence", p =>
            {
                p.Name = "Silence";
                p.Content = File.ReadAllBytes(track);
            });
        }
    }
}
