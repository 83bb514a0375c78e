/*
 * Holds the launch paths that Program writes to settings.json after the game exits; the username
 * is not stored.
 */
namespace Minecraft_Launcher_V1
{
    internal class Settings
    {
        public string JavaFilePath { get; set; }
        public string JavaFileName { get; set; }
        public string SoundFilePath { get; set; }
    }
}
