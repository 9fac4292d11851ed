// Stand-in for the media-center program itself: loads the built plug-in, starts it on a UI thread
// that runs a WinForms message loop, and raises there the events typed on standard input.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Player;

namespace MediaPortal
{
    public static class Host
    {
        private const string Usage = "commands: play <tv|radio|video|music> <file or URL> [timeshift] | stop | end" +
                                     " | property <name> <value> | volume <n> | status | setup | quit";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: MediaCenterStub.exe <MyVolume.dll or its folder> [config folder] [starting level]");
                return 2;
            }
            string path = Directory.Exists(args[0]) ? Path.Combine(args[0], "MyVolume.dll") : args[0];
            if (args.Length > 1)
            {
                Config.ConfigFolder = Path.GetFullPath(args[1]);
            }
            if (args.Length > 2)
            {
                new Mixer.Mixer().Volume = int.Parse(args[2]);
                VolumeHandler.Instance.Volume = int.Parse(args[2]);
            }

            // The plug-in's own dependencies lie beside it, outside this program's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                {
                    string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)),
                                               new AssemblyName(e.Name).Name + ".dll");
                    return File.Exists(file) ? Assembly.LoadFrom(file) : null;
                };
            Assembly assembly = Assembly.LoadFrom(path);
            Type type = assembly.GetTypes().First(t => typeof(IPlugin).IsAssignableFrom(t) &&
                                                       typeof(ISetupForm).IsAssignableFrom(t));
            Control ui = new Control();
            IntPtr handle = ui.Handle;
            ISetupForm plugin = (ISetupForm) Activator.CreateInstance(type);
            Console.WriteLine("{0} by {1}: {2}", plugin.PluginName(), plugin.Author(), plugin.Description());
            PluginIconsAttribute icons = type.GetCustomAttribute<PluginIconsAttribute>();
            foreach (string name in new[] {icons.EnabledIcon, icons.DisabledIcon})
            {
                Console.WriteLine("icon {0}: {1}", name, IconState(assembly, name));
            }
            ((IPlugin) plugin).Start();
            Console.WriteLine(Usage);

            new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                    {
                        ui.Invoke((Action) (() => Run(plugin, line)));
                    }
                    ui.Invoke((Action) (() =>
                        {
                            ((IPlugin) plugin).Stop();
                            Application.ExitThread();
                        }));
                }) {IsBackground = true}.Start();
            Application.Run();
            return 0;
        }

        private static string IconState(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return "missing";
                }
                try
                {
                    using (Image.FromStream(stream))
                    {
                        return "found";
                    }
                }
                catch (ArgumentException)
                {
                    return "not an image";
                }
            }
        }

        private static void Run(ISetupForm plugin, string line)
        {
            string[] words = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            g_Player.MediaType type;
            int level;
            if (command == "play" && words.Length > 2 && Enum.TryParse(words[1], true, out type))
            {
                g_Player.Play(type, words[2], words.Length > 3 && words[3] == "timeshift");
            }
            else if (command == "stop")
            {
                g_Player.Stop();
            }
            else if (command == "end")
            {
                g_Player.End();
            }
            else if (command == "property" && words.Length > 2)
            {
                GUIPropertyManager.SetProperty(words[1], line.Split(new[] {' '}, 3, StringSplitOptions.RemoveEmptyEntries)[2]);
            }
            else if (command == "volume" && words.Length > 1 && int.TryParse(words[1], out level))
            {
                VolumeHandler.Instance.Volume = level;
                GUIWindowManager.SendThreadMessage(new GUIMessage(GUIMessage.MessageType.GUI_MSG_VOLUME_CHANGED));
            }
            else if (command == "status")
            {
                Console.WriteLine("mixer {0}, volume handler {1}, playing: {2}", new Mixer.Mixer().Volume,
                                  VolumeHandler.Instance.Volume,
                                  g_Player.Playing
                                      ? g_Player.CurrentFile + (g_Player.IsTimeShifting ? " (timeshifting)" : "")
                                      : "nothing");
            }
            else if (command == "setup")
            {
                plugin.ShowPlugin();
            }
            else if (command != "")
            {
                Console.WriteLine(Usage);
            }
        }
    }
}
