/*
 * Keeps a volume per source in MyVolume.xml, in sections named after the current TV channel, radio
 * channel or stream host, plus a "Default" section holding the volume captured at startup. The
 * constructor loads the options, records that volume and subscribes to MediaPortal's message,
 * property and player events. Property changes remember the latest channel names and switch
 * currentChannel during timeshifting, while playback start picks the section and loads its volume.
 * Volume-changed messages save the level under currentChannel. Stop or end starts a timer whose
 * tick runs a thread that falls back to Default only if no playback started in the meantime.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Mixer;
using MediaPortal.Player;
using MediaPortal.Profile;
using Timer = System.Windows.Forms.Timer;

namespace MyVolume
{
    [PluginIcons("MyVolume.Enabled.png", "MyVolume.Disabled.png")]
    public class MyVolume : ISetupForm, IPlugin
    {
        /// <summary>
        /// Section name used by both saveVolume and loadVolume; "Default" selects the startup
        /// volume.
        /// </summary>
        private string currentChannel = "Default";
        /// <summary>
        /// A new thread is created on each timer tick; this field holds only the latest one.
        /// </summary>
        private Thread myVolumeThread;
        private readonly Mixer mixer;
        private readonly int initVolume;
        private readonly Timer delayTimerStop;
        private bool externalVolume;
        private bool learningMode;
        private bool considerStreams;
        /// <summary>
        /// Kept at 1 ms when the config cannot be parsed; it becomes the stop timer's interval.
        /// </summary>
        private int stopDelay = 1;
        /// <summary>
        /// Last names seen in property changes, recorded even outside timeshifting so that
        /// onPlayerStarted can use them when timeshifted playback begins.
        /// </summary>
        private string tempCurrentTvChannel = "Default";
        private string tempCurrentRadioChannel = "Default";
        /// <summary>
        /// Set true on start and false on stop or end; run reads it after the delay to tell whether
        /// playback resumed.
        /// </summary>
        private bool playerStarted;

        public void Start()
        {
        }

        public void Stop()
        {
            Log.Debug("MyVolume: Stop()");
        }

        public string Author()
        {
            return "Jane Example";
        }

        public bool CanEnable()
        {
            return true;
        }

        public bool DefaultEnabled()
        {
            return true;
        }

        public string Description()
        {
            return "Saves the volume of each TV/Radio channel and internet streams.";
        }

        public bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus,
                            out string strPictureImage)
        {
            strButtonText = String.Empty;
            strButtonImage = String.Empty;
            strButtonImageFocus = String.Empty;
            strPictureImage = String.Empty;
            return false;
        }

        public int GetWindowId()
        {
            return 24971982;
        }

        public bool HasSetup()
        {
            return true;
        }

        public string PluginName()
        {
            return "MyVolume";
        }

        /// <summary>
        /// The options are read only in the constructor, so changes made in this dialog apply the
        /// next time the plugin is constructed.
        /// </summary>
        public void ShowPlugin()
        {
            MyVolumeSetup form = new MyVolumeSetup();
            form.ShowDialog();
        }

        /// <summary>
        /// loadConfig runs first because externalVolume and stopDelay decide the volume source and
        /// the timer interval used below.
        /// </summary>
        public MyVolume()
        {
            loadConfig();

            mixer = new Mixer();
            if (externalVolume)
            {
                initVolume = getVolumeHandler().Volume;
            }
            else
            {
                initVolume = mixer.Volume;
            }

            delayTimerStop = new Timer {Interval = stopDelay};
            delayTimerStop.Tick += delayStop;


            try
            {
                using (Settings writer = new Settings(Config.GetFile(Config.Dir.Config, "MyVolume.xml"), false))
                {
                    // Overwrites the Default section on every startup, so the fallback is always
                    // the volume at launch.
                    writer.SetValue("Default", "Volume", initVolume);
                }
            }
            catch (Exception ex)
            {
                Log.Error("MyVolume: MyVolume.xml not found");
                Log.Error(ex);
            }

            GUIWindowManager.OnThreadMessageHandler += onMessage;
            GUIPropertyManager.OnPropertyChanged += onPropertyChange;

            g_Player.PlayBackStopped += onPlayerStopped;
            g_Player.PlayBackStarted += onPlayerStarted;
            g_Player.PlayBackEnded += onPlayerEnded;

            Log.Debug("MyVolume: Start()");
        }

        private static VolumeHandler getVolumeHandler()
        {
            return VolumeHandler.Instance;
        }

        private void loadConfig()
        {
            using (Settings reader = new Settings(Config.GetFile(Config.Dir.Config, "MyVolume.xml"), false))
            {
                try
                {
                    // Only a FormatException is caught; on failure the remaining fields keep their
                    // initial values, which are false for the flags and 1 for stopDelay.
                    stopDelay = (Convert.ToInt32(reader.GetValue("Config", "delay on stop")));
                    externalVolume = (Convert.ToBoolean(reader.GetValue("Config", "Master Volume External")));
                    learningMode = (Convert.ToBoolean(reader.GetValue("Config", "learning mode")));
                    considerStreams = (Convert.ToBoolean(reader.GetValue("Config", "consider streams")));
                    Log.Debug("MyVolume: Config loaded!");
                }
                catch (FormatException ex)
                {
                    Log.Error(
                        "MyVolume: Config loaded failed! Maybe the first run with an old file version, press \"Save and Close\" in MyVolume Setup and re-run");
                    Log.Error(ex);
                }
            }
        }

        private void saveVolume(int volume)
        {
            using (Settings writer = new Settings(Config.GetFile(Config.Dir.Config, "MyVolume.xml"), false))
            {
                try
                {
                    // Stores a volume only in receiver or learning mode. With the MediaPortal
                    // control and learning off, changes are not recorded, and loadVolume uses
                    // whatever sections already exist.
                    if (externalVolume || learningMode)
                    {
                        writer.SetValue(currentChannel, "Volume", volume);
                        Log.Debug("MyVolume: Volume saved for {0}!", currentChannel);
                    }
                }
                catch (Exception)
                {
                    Log.Debug("MyVolume: failed to save volume");
                }
            }
        }


        private void loadVolume()
        {
            // Leaves the volume untouched when a local, non-timeshifted file plays under a channel
            // section. The Default section and streams, whose URIs are not files, still load.
            if (!g_Player.IsTimeShifting && !currentChannel.Equals("Default") && getUri(g_Player.CurrentFile).IsFile)
            {
                return;
            }

            using (Settings reader = new Settings(Config.GetFile(Config.Dir.Config, "MyVolume.xml"), false))
            {
                try
                {
                    // Uses the same condition as saveVolume to pick VolumeHandler; otherwise the
                    // system mixer is set, here and in the fallback below.
                    if (externalVolume || learningMode)
                    {
                        getVolumeHandler().Volume = (Convert.ToInt32(reader.GetValue(currentChannel, "Volume")));
                    }
                    else
                    {
                        mixer.Volume = (Convert.ToInt32(reader.GetValue(currentChannel, "Volume")));
                    }
                    Log.Debug("MyVolume: load volume for {0}", currentChannel);
                }
                catch (FormatException)
                {
                    // Reached when the value read for currentChannel cannot be parsed as an
                    // integer, for example a source never saved; the startup volume is applied
                    // instead.
                    if (externalVolume || learningMode)
                    {
                        getVolumeHandler().Volume = (Convert.ToInt32(reader.GetValue("Default", "Volume")));
                    }
                    else
                    {
                        mixer.Volume = (Convert.ToInt32(reader.GetValue("Default", "Volume")));
                    }
                    Log.Debug("MyVolume: load volume failed, set volume to init volume ...still learning :-)");
                }
            }
        }

        private void onMessage(object obj, GUIMessage msg)
        {
            switch (msg.Message)
            {
                case GUIMessage.MessageType.GUI_MSG_VOLUME_CHANGED:
                    Log.Debug("MyVolume: volume changed");
                    // Saves VolumeHandler's current level under whatever currentChannel is at that
                    // moment.
                    saveVolume(getVolumeHandler().Volume);
                    break;
            }
        }

        private void onPropertyChange(string property, string value)
        {
            switch (property)
            {
                case "#TV.View.channel":
                    // Recorded on every change, but currentChannel switches only for a non-empty,
                    // new name during timeshifted TV. For example, zapping from channel A to B
                    // loads B's saved volume.
                    tempCurrentTvChannel = value;
                    if (!value.Equals("") && currentChannel != value && g_Player.IsTimeShifting &&
                        g_Player.IsTV)
                    {
                        currentChannel = value;
                        Log.Debug("MyVolume: TV channel changed to {0}", currentChannel);
                        loadVolume();
                    }
                    break;
                case "#Play.Current.ArtistThumb":
                    // A value containing ":\" is treated as a file path rather than a station
                    // name, so it is neither remembered nor used as a section.
                    if (!value.Contains(@":\"))
                    {
                        //store channelname only
                        tempCurrentRadioChannel = value;
                    }

                    if (!value.Equals("") && !value.Contains(@":\") && currentChannel != value &&
                        g_Player.IsTimeShifting && g_Player.IsRadio)
                    {
                        currentChannel = value;
                        Log.Debug("MyVolume: Radio channel changed to {0}", currentChannel);
                        loadVolume();
                    }
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void onPlayerStarted(g_Player.MediaType type, string filename)
        {
            playerStarted = true;

            Log.Debug("MyVolume: on player start isTV: " + g_Player.IsTV + " isTimeshifting: " +
                      g_Player.IsTimeShifting +
                      " isRadio: " + g_Player.IsRadio + " isStream: " + !getUri(filename).IsFile + " MediaType: " + type +
                      " CurrentFile: " + filename);

            if (!g_Player.IsTimeShifting)
            {
                if (!getUri(filename).IsFile && considerStreams)
                {
                    currentChannel = getUri(filename).DnsSafeHost;
                }
                else
                {
                    currentChannel = "Default";
                }
            }

            // Uses the names captured by onPropertyChange, which may arrive before playback
            // starts.
            if (g_Player.IsTimeShifting)
            {
                switch (type)
                {
                    case g_Player.MediaType.TV:
                        currentChannel = tempCurrentTvChannel;
                        break;
                    case g_Player.MediaType.Radio:
                        currentChannel = tempCurrentRadioChannel;
                        break;
                    default:
                        currentChannel = "Default";
                        break;
                }
            }
            loadVolume();
            Log.Debug("MyVolume: player started MediaType: {0}", type);
        }

        private void onPlayerStopped(g_Player.MediaType type, int stoptime, string filename)
        {
            Log.Debug("MyVolume: on player stopped: isTV: " + g_Player.IsTV + " isTimeshifting: " +
                      g_Player.IsTimeShifting +
                      " isRadio: " + g_Player.IsRadio);
            Log.Debug("MyVolume: player stopped");

            Log.Debug("MyVolume: delay started");
            // Cleared before the timer starts, so that a start event during the delay sets it back
            // and run keeps the channel volume.
            playerStarted = false;
            delayTimerStop.Start();
        }

        private void onPlayerEnded(g_Player.MediaType type, string filename)
        {
            Log.Debug("MyVolume: on player ended: isTV: " + g_Player.IsTV + " isTimeshifting: " +
                      g_Player.IsTimeShifting +
                      " isRadio: " + g_Player.IsRadio);
            Log.Debug("MyVolume: player ended");

            Log.Debug("MyVolume: delay started");
            playerStarted = false;
            delayTimerStop.Start();
        }

        private void delayStop(object sender, EventArgs e)
        {
            Log.Debug("MyVolume: on player delay stop isTV: " + g_Player.IsTV + " isTimeshifting: " +
                      g_Player.IsTimeShifting +
                      " isRadio: " + g_Player.IsRadio + " isPlaying: " + g_Player.Playing);
            // Stopped first so each stop or end produces a single tick.
            delayTimerStop.Stop();

            myVolumeThread = new Thread(run) {Name = "MyVolumeThread", Priority = ThreadPriority.BelowNormal};
            myVolumeThread.Start();
        }

        // Synchronized with onPlayerStarted, so a restart during the delay isn't overwritten by Default.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void run()
        {
            Log.Debug("MyVolume: playerStarted: " + playerStarted);
            // For example, with a 1000 ms delay, a stop followed by a restart within a second
            // keeps the current volume instead of reverting to Default.
            if (!playerStarted)
            {
                currentChannel = "Default";
                loadVolume();
                Log.Debug("MyVolume: delay stopped and player stopped");
            }
            else
            {
                Log.Debug("MyVolume: delay stopped and player is still playing");
            }
        }

        private static Uri getUri(string url)
        {
            // Local paths such as C:\rec.ts give IsFile true and http URLs give false, which is
            // how streams are told apart.
            return new Uri(url);
        }
    }
}
