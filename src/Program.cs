using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DiscordRPC;
using DiscordRPC.Logging;
using NAudio.CoreAudioApi;

namespace Minecraft_Launcher_V1
{
    internal class Program
    {
        private static DiscordRpcClient discordRpcClient;

        static void Main(string[] args)
        {
            // Initialize Discord RPC
            InitializeDiscordRPC();

            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine("Not affiliated with Mojang or Microsoft. Do not distribute!");
            Console.ResetColor();

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Minecraft Client - V1.00");
            Console.ResetColor();

            Console.ForegroundColor = ConsoleColor.Blue;
            Console.WriteLine("Made Possible by MCP and Mojang/Microsoft | Made by PrivateUser");
            Console.ResetColor();
            

            // Default paths (can be modified by the user)
            string javaFilePath = "";
            string javaFileName = "";
            string soundFilePath = "";
            string username = "";
            
            // If there are enough arguments in args, use them as the file path and sound file path
            if (args.Length >= 3)
            {
                // Iterate through the arguments and check for the expected format
                foreach (string arg in args)
                {
                    // Matching is by prefix and unknown arguments are skipped. A repeated key
                    // keeps its last value.
                    if (arg.StartsWith("-javaFilePath="))
                    {
                        javaFilePath = arg.Substring("-javaFilePath=".Length);
                    }
                    else if (arg.StartsWith("-javaFileName="))
                    {
                        javaFileName = arg.Substring("-javaFileName=".Length);
                    }
                    else if (arg.StartsWith("-soundFilePath="))
                    {
                        soundFilePath = arg.Substring("-soundFilePath=".Length);
                    }
                    else if (arg.StartsWith("-username="))
                    {
                        username = arg.Substring("-username=".Length);
                    }
                }
            }

            // Any one of the three paths missing causes all four values to be prompted again,
            // discarding whatever the arguments gave. The username is not part of this check and
            // may stay empty.
            if (string.IsNullOrEmpty(javaFilePath) || string.IsNullOrEmpty(javaFileName) || string.IsNullOrEmpty(soundFilePath))
            {
                // Prompt the user for input
                Console.Write("Please enter the path to the folder containing the Java file: ");
                javaFilePath = Console.ReadLine();
                Console.Write("Please enter the java file name: ");
                javaFileName = Console.ReadLine();
                Console.Write("Please enter the path to the sound file: ");
                soundFilePath = Console.ReadLine();
                Console.Write("Please enter your username: ");
                username = Console.ReadLine();
            }

            // Combine to get the full java file path
            string filePath = Path.Combine(javaFilePath, javaFileName);

            // Check if the filePath is empty, contains only whitespace or does not exist
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                // Handle the case where filePath is invalid
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Invalid file path.");
                Console.ResetColor();

                Console.ReadLine();
            }
            else
            {

                // Automatically set the natives and assets folder paths based on the java file's folder
                string userFolderPath = Path.GetDirectoryName(filePath);
                string nativesFolderPath = Path.Combine(userFolderPath, "natives");
                string assetsFolderPath = Path.Combine(userFolderPath, "assets");

                // Check if natives folder exists, exit if not
                if (!Directory.Exists(nativesFolderPath))
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("Natives not found.");
                    Console.ResetColor();

                    Console.ReadLine();
                }
                else
                {

                    // Clear the console screen
                    ClearConsole();

                    // Set the default audio output device unmuted to ensure sound plays properly
                    SetDefaultAudioOutputDevice();

                    // Start the Java process
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = "java",
                        Arguments = $"-Xmx1024M -Xms1024M " +
                                    $"-Djava.library.path={QuoteArgument(nativesFolderPath)} " +
                                    $"-Djavafx.platform=none " +
                                    $"-DsoundFile={QuoteArgument(soundFilePath)} " +
                                    $"-jar {QuoteArgument(filePath)} " +
                                    $"-username={QuoteArgument(username)}",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };


                    try
                    {
                        Console.WriteLine("Running...");

                        // Process.Start throws when java cannot be found on PATH, and the catch
                        // below reports this. When it returns null nothing is printed.
                        using (Process process = Process.Start(startInfo))
                        {

                            if (process != null)
                            {
                                // Wait for the process to finish
                                Task<string> errorTask = process.StandardError.ReadToEndAsync();
                                string output = process.StandardOutput.ReadToEnd();
                                // Only read after stdout has reached end of stream, so by then the
                                // child has closed its output.
                                string error = errorTask.Result;

                                // Print output and error to the console
                                Console.WriteLine("Output:");
                                Console.WriteLine(output);

                                if (!string.IsNullOrWhiteSpace(error))
                                {
                                    Console.WriteLine("Error:");
                                    Console.WriteLine(error);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"An error occurred: {ex.Message}");
                    }
                    // Reached whether the game exited normally or failed to start, so the settings
                    // below are saved in both cases.
                    Console.WriteLine("Closing");


                    // Save the paths to settings.json
                    Settings settings = new Settings
                    {
                        JavaFilePath = javaFilePath,
                        JavaFileName = javaFileName,
                        SoundFilePath = soundFilePath
                    };

                    // The username is not saved. The relative path puts the file in the current
                    // working directory, which is not necessarily next to the executable.
                    File.WriteAllText("settings.json", JsonConvert.SerializeObject(settings));
                }

            }
            
            
        }
            
        private static void InitializeDiscordRPC()
        {
            discordRpcClient = new DiscordRpcClient("YOUR_DISCORD_APPLICATION_ID");
            discordRpcClient.Logger = new ConsoleLogger() { Level = LogLevel.Warning };
            discordRpcClient.Initialize();
            // The handler is attached after Initialize, so presence is only set if the ready event
            // arrives after this line runs.
            discordRpcClient.OnReady += (sender, e) =>
            {
                Console.WriteLine("Discord RPC is ready.");
                UpdateDiscordPresence();
            };

        }

        private static void UpdateDiscordPresence()
        {
            var presence = new RichPresence
            {
                Details = "Playing Minecraft",
                State = "In Launcher",
                Timestamps = Timestamps.Now,
                Assets = new Assets
                {
                    LargeImageKey = "minecraft_logo",
                    LargeImageText = "Minecraft"
                }
            };

            discordRpcClient.SetPresence(presence);

        }

        static void ClearConsole()
        {
            // Clear the console screen
            Console.Clear();
        }
        static void SetDefaultAudioOutputDevice()
        {
            try
            {
                // Create an instance of MMDeviceEnumerator
                MMDeviceEnumerator deviceEnumerator = new MMDeviceEnumerator();

                // Get the default audio endpoint; this throws when there is no active output device
                MMDevice defaultDevice = deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

                // Set volume to ensure sound isn't muted
                defaultDevice.AudioEndpointVolume.Mute = false;
            }
            catch (Exception ex)
            {
                // The game still starts and the settings are still saved
                Console.WriteLine($"Could not unmute the default audio output: {ex.Message}");
            }
        }

        /// <summary>
        /// Wraps a value in double quotes using the Windows argument rules, so a path with spaces
        /// or quotes reaches java as one argument. Null becomes an empty quoted argument "".
        /// </summary>
        static string QuoteArgument(string value)
        {
            // Quote a value for the command line, escaping quotes and trailing backslashes
            StringBuilder builder = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value ?? "")
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Backslashes only escape when they precede a quote, so a run before a quote is
                // doubled plus one to escape the quote itself. Example: a\"b becomes a\\\"b.
                // Elsewhere the run is kept as is.
                builder.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(c);
                backslashes = 0;
            }
            // Trailing backslashes are doubled so they don't escape the closing quote. Example:
            // C:\dir\ becomes "C:\dir\\".
            builder.Append('\\', backslashes * 2).Append('"');
            return builder.ToString();
        }
    }
}
