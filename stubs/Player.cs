// Stand-in for the media-center program's player and volume control: no media is decoded, the
// player only holds what plays and raises its events; the volume handler holds a level.
using System;

namespace MediaPortal.Player
{
    public static class g_Player
    {
        public enum MediaType
        {
            Video,
            TV,
            Radio,
            Music
        }

        public delegate void StartedHandler(MediaType type, string filename);
        public delegate void StoppedHandler(MediaType type, int stoptime, string filename);
        public delegate void EndedHandler(MediaType type, string filename);

        public static event StartedHandler PlayBackStarted;
        public static event StoppedHandler PlayBackStopped;
        public static event EndedHandler PlayBackEnded;

        private static MediaType currentType;
        private static DateTime startTime;

        public static bool Playing { get; private set; }
        public static bool IsTimeShifting { get; private set; }
        public static string CurrentFile { get; private set; } = "";
        public static bool IsTV => Playing && currentType == MediaType.TV;
        public static bool IsRadio => Playing && currentType == MediaType.Radio;

        public static void Play(MediaType type, string file, bool timeShifting)
        {
            currentType = type;
            CurrentFile = file;
            IsTimeShifting = timeShifting;
            Playing = true;
            startTime = DateTime.Now;
            PlayBackStarted?.Invoke(type, file);
        }

        /// <summary>The user stops playback.</summary>
        public static void Stop()
        {
            string file = Halt();
            PlayBackStopped?.Invoke(currentType, (int) (DateTime.Now - startTime).TotalSeconds, file);
        }

        /// <summary>Playback reaches the end of the media.</summary>
        public static void End()
        {
            string file = Halt();
            PlayBackEnded?.Invoke(currentType, file);
        }

        private static string Halt()
        {
            string file = CurrentFile;
            Playing = false;
            IsTimeShifting = false;
            CurrentFile = "";
            return file;
        }
    }

    /// <summary>The program's own volume control; a device, here a level.</summary>
    public class VolumeHandler
    {
        public static VolumeHandler Instance { get; } = new VolumeHandler();

        public int Volume { get; set; }
    }
}
