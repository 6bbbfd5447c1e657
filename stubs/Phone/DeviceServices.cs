// Part of the stand-in phone: the device services that a platform project would give the app.
using System;
using System.IO;
using CALRILIO;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class FileHelper : IFileHelper
    {
        readonly string dataFolder;
        readonly string deviceId;

        public FileHelper(string dataFolder, string deviceId)
        {
            this.dataFolder = dataFolder;
            this.deviceId = deviceId;
            Directory.CreateDirectory(dataFolder);
        }

        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(dataFolder, filename);
        }

        public string PhoneId()
        {
            return deviceId;
        }

        public string ApplicationVer()
        {
            return typeof(App).Assembly.GetName().Version.ToString(2);
        }

        public void OpenSettings()
        {
            Screen.Print("[settings opened]");
        }

        public void OpenAppSettings()
        {
            Screen.Print("[app settings opened]");
        }
    }

    public class TextToSpeech : ITextToSpeech
    {
        public void Speak(string text)
        {
            Screen.Print("[speaks] " + text);
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// Returns an empty dictionary, whereas a Xamarin.Forms platform supplies the Device.Styles
        /// entries, so lookups of those style keys find nothing.
        /// </summary>
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
