// Stand-in for the media-center program's GUI library: log, plug-in interfaces, icons attribute,
// thread messages and properties.
using System;

namespace MediaPortal.GUI.Library
{
    public static class Log
    {
        public static void Debug(string format, params object[] args)
        {
            Console.WriteLine("DEBUG " + (args.Length == 0 ? format : string.Format(format, args)));
        }

        public static void Error(string message)
        {
            Console.WriteLine("ERROR " + message);
        }

        public static void Error(Exception ex)
        {
            Console.WriteLine("ERROR " + ex.GetType().Name + ": " + ex.Message);
        }
    }

    public interface IPlugin
    {
        void Start();
        void Stop();
    }

    public interface ISetupForm
    {
        string PluginName();
        string Description();
        string Author();
        void ShowPlugin();
        bool CanEnable();
        bool DefaultEnabled();
        bool HasSetup();
        int GetWindowId();
        bool GetHome(out string strButtonText, out string strButtonImage, out string strButtonImageFocus,
                     out string strPictureImage);
    }

    /// <summary>Names the manifest resources of the plug-in's enabled and disabled icons.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginIconsAttribute : Attribute
    {
        public PluginIconsAttribute(string enabledIcon, string disabledIcon)
        {
            EnabledIcon = enabledIcon;
            DisabledIcon = disabledIcon;
        }

        public string EnabledIcon { get; }
        public string DisabledIcon { get; }
    }

    public class GUIMessage
    {
        public enum MessageType
        {
            GUI_MSG_VOLUME_CHANGED
        }

        public GUIMessage(MessageType message)
        {
            Message = message;
        }

        public MessageType Message { get; }
    }

    public static class GUIWindowManager
    {
        public delegate void ThreadMessageHandler(object sender, GUIMessage message);

        public static event ThreadMessageHandler OnThreadMessageHandler;

        /// <summary>
        /// The message reaches the handlers at once, on the caller's thread, whereas the program's
        /// window manager queues thread messages and dispatches them later on its GUI thread.
        /// </summary>
        public static void SendThreadMessage(GUIMessage message)
        {
            OnThreadMessageHandler?.Invoke(null, message);
        }
    }

    public static class GUIPropertyManager
    {
        public delegate void OnPropertyChangedHandler(string tag, string tagValue);

        public static event OnPropertyChangedHandler OnPropertyChanged;

        /// <summary>
        /// Only raises the event; no value is stored, unlike the program's property manager, which
        /// keeps each property for later reads.
        /// </summary>
        public static void SetProperty(string tag, string tagValue)
        {
            OnPropertyChanged?.Invoke(tag, tagValue);
        }
    }
}
