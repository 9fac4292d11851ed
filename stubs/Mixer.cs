// Stand-in for the media-center program's system mixer: a device, here one level that all instances share.
namespace MediaPortal.Mixer
{
    public class Mixer
    {
        private static int level;

        public int Volume
        {
            get { return level; }
            set { level = value; }
        }
    }
}
