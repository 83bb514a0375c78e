// Stand-in for the Windows audio device that NAudio.CoreAudioApi reaches through COM, which this
// machine lacks. Only what the launcher calls: each endpoint keeps its mute state in memory and
// writes a line to standard error each time Mute is set. With NAUDIO_NO_DEVICE set, the machine
// has no audio output device and GetDefaultAudioEndpoint throws as COM does (E_NOTFOUND).
using System;
using System.Runtime.InteropServices;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    public class MMDeviceEnumerator
    {
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            if (Environment.GetEnvironmentVariable("NAUDIO_NO_DEVICE") != null)
            {
                throw new COMException("Element not found. (0x80070490)", unchecked((int)0x80070490));
            }
            return new MMDevice(new AudioEndpointVolume(dataFlow, role));
        }
    }

    public class MMDevice
    {
        internal MMDevice(AudioEndpointVolume audioEndpointVolume)
        {
            AudioEndpointVolume = audioEndpointVolume;
        }

        public AudioEndpointVolume AudioEndpointVolume { get; }
    }

    public class AudioEndpointVolume
    {
        private readonly DataFlow dataFlow;
        private readonly Role role;
        private bool mute;

        internal AudioEndpointVolume(DataFlow dataFlow, Role role)
        {
            this.dataFlow = dataFlow;
            this.role = role;
        }

        public bool Mute
        {
            get { return mute; }
            set
            {
                mute = value;
                Console.Error.WriteLine($"Audio endpoint {dataFlow} {role}: Mute set to {value}");
            }
        }
    }
}
