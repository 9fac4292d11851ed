// Drives the plug-in as the host joins it: the stand-in's events and levels, a config folder of the test's own.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Mixer;
using MediaPortal.Player;
using MediaPortal.Profile;
using NUnit.Framework;

namespace MyVolume.Tests
{
    /// <summary>
    /// The setup dialog and the message pumping in WaitForDelay both need WinForms, which expects a
    /// single-threaded apartment.
    /// </summary>
    [TestFixture, Apartment(ApartmentState.STA)]
    public class MyVolumeTests
    {
        /// <summary>
        /// The stub mixer keeps one static level, so this instance sees the same level as the
        /// plug-in's own Mixer instances.
        /// </summary>
        private readonly Mixer mixer = new Mixer();
        private static VolumeHandler Handler => VolumeHandler.Instance;

        [SetUp]
        public void SetUp()
        {
            // Every test constructs a new plug-in that subscribes to these static events, so
            // handlers left over from earlier tests would otherwise also react.
            foreach (Type type in new[] {typeof(g_Player), typeof(GUIWindowManager), typeof(GUIPropertyManager)})
            {
                foreach (EventInfo e in type.GetEvents())
                {
                    // A field-like static event is backed by a private static field of the same
                    // name; setting that field to null drops every subscriber.
                    type.GetField(e.Name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
            }
            // With no handler subscribed, this clears Playing, CurrentFile and IsTimeShifting left
            // over from the last test without telling any plug-in.
            g_Player.Stop();
            // A fresh folder per test keeps the levels saved in MyVolume.xml by one test from
            // being read by another.
            Config.ConfigFolder = Path.Combine(Path.GetTempPath(), "MyVolumeTests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(Config.ConfigFolder);
            // The two levels differ, so an assertion can tell which control was read: 60 means the
            // mixer, 40 means the volume handler.
            mixer.Volume = 60;
            Handler.Volume = 40;
        }

        private static string File => Config.GetFile(Config.Dir.Config, "MyVolume.xml");

        private static void Set(string section, string entry, object value)
        {
            using (Settings settings = new Settings(File, false))
            {
                settings.SetValue(section, entry, value);
            }
        }

        private static string Get(string section, string entry)
        {
            using (Settings settings = new Settings(File, false))
            {
                return settings.GetValue(section, entry);
            }
        }

        /// <summary>
        /// The values are taken as object so a test can also write text that does not parse, such
        /// as "soon"; the plug-in reads these entries when it is constructed, so they must be
        /// written first.
        /// </summary>
        private static MyVolume Plugin(object delay, object external, bool learning = false, bool streams = false)
        {
            Set("Config", "delay on stop", delay);
            Set("Config", "Master Volume External", external);
            Set("Config", "learning mode", learning);
            Set("Config", "consider streams", streams);
            return new MyVolume();
        }

        /// <summary>
        /// Does what the host's volume command does; the stub delivers the message synchronously,
        /// so the plug-in has reacted by the time this returns.
        /// </summary>
        private static void Volume(int level)
        {
            Handler.Volume = level;
            GUIWindowManager.SendThreadMessage(new GUIMessage(GUIMessage.MessageType.GUI_MSG_VOLUME_CHANGED));
        }

        /// <summary>Pumps the message loop until the stop timer has ticked, then waits for its thread.</summary>
        private static void WaitForDelay(MyVolume plugin)
        {
            // The test watches the plug-in's private thread field: the stop timer's tick stores a
            // new thread there, so a change of reference marks the tick.
            FieldInfo field = typeof(MyVolume).GetField("myVolumeThread", BindingFlags.Instance | BindingFlags.NonPublic);
            object before = field.GetValue(plugin);
            Stopwatch watch = Stopwatch.StartNew();
            // The five-second cap stops a tick that never comes from hanging the test, and the
            // assertion below then reports it.
            while (field.GetValue(plugin) == before && watch.ElapsedMilliseconds < 5000)
            {
                // The stop timer is ticked by this thread's message loop, so it is pumped here by
                // hand.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // Joining makes sure the thread has finished setting the level before the caller
            // asserts on it.
            Assert.That(field.GetValue(plugin), Is.Not.SameAs(before), "the stop timer never ticked");
            ((Thread) field.GetValue(plugin)).Join();
        }

        [Test]
        public void HostFindsPluginAndBothIcons()
        {
            string folder = TestContext.CurrentContext.TestDirectory;
            // The host loads the plug-in from the test folder and is given this test's config
            // folder, so it reads and writes no other test's file.
            ProcessStartInfo start = new ProcessStartInfo("mono",
                $"\"{Path.Combine(folder, "MediaCenterStub.exe")}\" \"{folder}\" \"{Config.ConfigFolder}\"")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                };
            using (Process host = Process.Start(start))
            {
                // Quit is sent first, so the host exits after printing its startup lines and
                // ReadToEnd can finish.
                host.StandardInput.WriteLine("quit");
                string output = host.StandardOutput.ReadToEnd();
                Assert.That(host.WaitForExit(30000), Is.True);
                Assert.That(output, Does.Contain("MyVolume by Jane Example"));
                Assert.That(output, Does.Contain("icon MyVolume.Enabled.png: found"));
                Assert.That(output, Does.Contain("icon MyVolume.Disabled.png: found"));
            }
        }

        [Test]
        public void ConstructionRecordsStartupLevelOfTheChosenControl()
        {
            // With the external option true the startup level is taken from the volume handler
            // (40); with false it comes from the mixer (60).
            Plugin(1, true);
            Assert.That(Get("Default", "Volume"), Is.EqualTo("40"));
            Plugin(1, false);
            Assert.That(Get("Default", "Volume"), Is.EqualTo("60"));
        }

        [Test]
        public void UnparsableConfigKeepsDefaults()
        {
            // External is true here, yet 60 is expected: once the delay fails to parse, the later
            // options must stay at their defaults.
            Plugin("soon", true);
            Assert.That(Get("Default", "Volume"), Is.EqualTo("60"), "receiver mode was read after the bad delay");
        }

        [Test]
        public void SetupDialogLoadsSwitchesAndSavesTheOptions()
        {
            Set("Config", "delay on stop", 1000);
            Set("Config", "Master Volume External", false);
            Set("Config", "learning mode", true);
            Set("Config", "consider streams", true);
            using (MyVolumeSetup form = new MyVolumeSetup())
            {
                // Searching with true also finds controls nested in group boxes or panels.
                T Find<T>(string name) where T : Control => (T) form.Controls.Find(name, true)[0];
                CheckBox learning = Find<CheckBox>("chkboxLearningMode");
                Label steps = Find<Label>("lblSteps");
                // A control's Visible reads false until its form is shown, so the lblSteps check
                // needs the form on screen.
                form.Show();
                Assert.That(Find<NumericUpDown>("numericUpDownStop").Value, Is.EqualTo(1000));
                Assert.That(Find<RadioButton>("rbtnMP").Checked, Is.True);
                Assert.That(learning.Checked && learning.Enabled && steps.Visible && form.Width == 500, Is.True);
                Assert.That(Find<CheckBox>("chkboxStream").Checked, Is.True);

                // Choosing the receiver must uncheck and disable learning mode, hide lblSteps and
                // narrow the form from 500 to 320.
                Find<RadioButton>("rbtnReceiver").Checked = true;
                Assert.That(learning.Checked || learning.Enabled || steps.Visible, Is.False);
                Assert.That(form.Width, Is.EqualTo(320));

                // Going back re-enables learning mode but leaves it unchecked, so the test checks
                // it again before saving.
                Find<RadioButton>("rbtnMP").Checked = true;
                Assert.That(learning.Enabled && steps.Visible && form.Width == 500, Is.True);
                learning.Checked = true;
                // The options are saved as text from ToString, hence "False" and "True" below.
                Find<Button>("btnSaveClose").PerformClick();
            }
            Assert.That(Get("Config", "delay on stop"), Is.EqualTo("1000"));
            Assert.That(Get("Config", "Master Volume External"), Is.EqualTo("False"));
            Assert.That(Get("Config", "learning mode"), Is.EqualTo("True"));
            Assert.That(Get("Config", "consider streams"), Is.EqualTo("True"));
        }

        [Test]
        public void SetupDialogKeepsDesignerDefaultsOnOutOfRangeDelay()
        {
            Set("Config", "delay on stop", 0);
            Set("Config", "Master Volume External", false);
            Set("Config", "consider streams", true);
            using (MyVolumeSetup form = new MyVolumeSetup())
            {
                // A delay of 0 is taken as out of range, so the designer's values stay: a delay of
                // 1, the receiver chosen and streams unchecked, though false and true were saved
                // for the last two.
                Assert.That(((NumericUpDown) form.Controls.Find("numericUpDownStop", true)[0]).Value, Is.EqualTo(1));
                Assert.That(((RadioButton) form.Controls.Find("rbtnReceiver", true)[0]).Checked, Is.True);
                Assert.That(((CheckBox) form.Controls.Find("chkboxStream", true)[0]).Checked, Is.False);
            }
        }

        [TestCase(true, false, ExpectedResult = "70")]
        [TestCase(false, true, ExpectedResult = "70")]
        [TestCase(false, false, ExpectedResult = "")]
        public string VolumeChangeIsSavedOnlyInReceiverOrLearningMode(bool external, bool learning)
        {
            // The channel is named before playback starts, so the level change below belongs to
            // section "A".
            Plugin(1, external, learning);
            GUIPropertyManager.SetProperty("#TV.View.channel", "A");
            g_Player.Play(g_Player.MediaType.TV, "/tv/live.ts", true);
            Volume(70);
            // An entry that was never written reads as "", which is the result expected when
            // neither receiver nor learning mode is on.
            return Get("A", "Volume");
        }

        [Test]
        public void ZappingDuringTimeshiftingLoadsTheChannelsLevel()
        {
            Set("A", "Volume", 70);
            Set("Radio One", "Volume", 55);
            Plugin(1, true);
            // Playback is already timeshifting when the channel property arrives, so the plug-in
            // must load that channel's level on the property change alone.
            g_Player.Play(g_Player.MediaType.TV, "/tv/live.ts", true);
            GUIPropertyManager.SetProperty("#TV.View.channel", "A");
            Assert.That(Handler.Volume, Is.EqualTo(70));

            g_Player.Play(g_Player.MediaType.Radio, "/radio/live.ts", true);
            // For radio the station name arrives in the artist-thumb property, and its section
            // supplies 55.
            GUIPropertyManager.SetProperty("#Play.Current.ArtistThumb", "Radio One");
            Assert.That(Handler.Volume, Is.EqualTo(55));
        }

        [Test]
        public void UnsavedSourceGetsDefaultAndThumbPathIsIgnored()
        {
            Set("A", "Volume", 70);
            Plugin(1, true);
            g_Player.Play(g_Player.MediaType.Radio, "/radio/live.ts", true);
            GUIPropertyManager.SetProperty("#Play.Current.ArtistThumb", "A");
            Assert.That(Handler.Volume, Is.EqualTo(70));
            // A value that looks like a file path is not treated as a station, so the level stays
            // at 70 instead of falling back.
            GUIPropertyManager.SetProperty("#Play.Current.ArtistThumb", @"C:\thumbs\radio.png");
            Assert.That(Handler.Volume, Is.EqualTo(70));
            // A station with no section falls back to the startup level recorded at construction,
            // 40 here because external is true.
            GUIPropertyManager.SetProperty("#Play.Current.ArtistThumb", "Never Saved");
            Assert.That(Handler.Volume, Is.EqualTo(40));
        }

        [Test]
        public void PlaybackStartPicksTheSection()
        {
            Set("radio.example", "Volume", 25);
            Set("A", "Volume", 70);
            // With streams considered, the host of the stream URL, radio.example, names the
            // section, giving 25.
            Plugin(1, true, streams: true);
            g_Player.Play(g_Player.MediaType.Music, "http://radio.example/live", false);
            Assert.That(Handler.Volume, Is.EqualTo(25));
            // A video file matches no section, so the startup level of 40 is set.
            g_Player.Play(g_Player.MediaType.Video, "/films/film.mkv", false);
            Assert.That(Handler.Volume, Is.EqualTo(40));
            GUIPropertyManager.SetProperty("#TV.View.channel", "A");
            g_Player.Play(g_Player.MediaType.TV, "/tv/live.ts", true);
            Assert.That(Handler.Volume, Is.EqualTo(70));
        }

        [Test]
        public void StopFallsBackToDefaultAfterTheDelayUnlessPlaybackRestarts()
        {
            Set("A", "Volume", 70);
            MyVolume plugin = Plugin(200, true);
            GUIPropertyManager.SetProperty("#TV.View.channel", "A");
            g_Player.Play(g_Player.MediaType.TV, "/tv/live.ts", true);
            // A 200 ms delay keeps the channel's 70 until the stop timer ticks, after which the
            // startup level of 40 applies.
            g_Player.Stop();
            Assert.That(Handler.Volume, Is.EqualTo(70), "fell back before the delay");
            WaitForDelay(plugin);
            Assert.That(Handler.Volume, Is.EqualTo(40));

            g_Player.Play(g_Player.MediaType.TV, "/tv/live.ts", true);
            // Playback restarts before the 200 ms run out, so when the timer ticks the level must
            // stay at the channel's 70.
            g_Player.End();
            g_Player.Play(g_Player.MediaType.TV, "/tv/live.ts", true);
            WaitForDelay(plugin);
            Assert.That(Handler.Volume, Is.EqualTo(70));
        }
    }
}
