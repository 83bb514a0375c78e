/*
 * Runs the built launcher as a child process, hosted by the current process's executable with the
 * DLL as its first argument, and checks its standard output, its standard error and the
 * settings.json it writes. xUnit builds a new instance for each Fact, so every test gets its own
 * temporary working folder. That folder holds a game folder with a copied game.jar and an empty
 * natives folder, plus an empty sound file. Run closes standard input before reading, so any
 * prompt the launcher shows reads end of input. The presence test first starts Discord.dll with
 * the same XDG_RUNTIME_DIR, so both processes agree on the socket path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace LauncherTests
{
    /// <summary>
    /// Runs the built launcher as its users do, as a process with arguments or standard input, in a
    /// temporary working folder, against the game stand-in's jar in a folder whose path has a space.
    /// </summary>
    public class LauncherTests
    {
        readonly string work = Directory.CreateTempSubdirectory().FullName;
        readonly string gameFolder;
        readonly string sound;
        readonly string settings;

        public LauncherTests()
        {
            gameFolder = Path.Combine(work, "game folder");
            Directory.CreateDirectory(Path.Combine(gameFolder, "natives"));
            // The jar is found by walking up four folders from the test output folder, so the game
            // project must be built before these tests run.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/game/build/game.jar"), Path.Combine(gameFolder, "game.jar"));
            sound = Path.Combine(work, "sound.wav");
            // The file only has to exist; its content is never read here.
            File.WriteAllText(sound, "");
            settings = Path.Combine(work, "settings.json");
        }

        Process Start(string dll, Dictionary<string, string> environment, string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Environment.ProcessPath)
            {
                WorkingDirectory = work,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ArgumentList quotes each argument on its own, so spaces, quotes and backslashes
            // reach the launcher unchanged.
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, dll));
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            foreach (var (key, value) in environment)
            {
                startInfo.Environment[key] = value;
            }
            return Process.Start(startInfo);
        }

        (string Output, string Error) Run(string input, Dictionary<string, string> environment, params string[] args)
        {
            using Process process = Start("Minecraft_Launcher_V1.dll", environment, args);
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            // Standard error is drained asynchronously while standard output is read to its end,
            // so a full pipe on either stream cannot stall the child.
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            // A launcher still running after 60000 ms fails the test instead of hanging it.
            Assert.True(process.WaitForExit(60000));
            return (output, error.Result);
        }

        (string Output, string Error) Run(params string[] args) => Run("", new Dictionary<string, string>(), args);

        [Fact]
        public void LaunchFromArguments()
        {
            // Quotes, inner spaces and a trailing backslash check that the username reaches the
            // game's output exactly as given.
            string username = @"Steve ""the\"" Miner\";
            // The later -javaFileName wins, as the saved settings show, and -unknown=1 is ignored.
            var (output, error) = Run($"-javaFilePath={gameFolder}", "-javaFileName=other.jar", "-javaFileName=game.jar",
                $"-soundFilePath={sound}", "-unknown=1", $"-username={username}");

            string game = $"Username: {username}\nSound file: {sound}\nNatives: {gameFolder}/natives\n";
            Assert.Matches($"(?s)Running\\.\\.\\.\n.*Output:\n.*{Regex.Escape(game)}.*Closing\n", output);
            Assert.Contains("Audio endpoint Render Multimedia: Mute set to False", error);
            // The username is not part of the saved settings.
            Assert.Equal($"{{\"JavaFilePath\":\"{gameFolder}\",\"JavaFileName\":\"game.jar\",\"SoundFilePath\":\"{sound}\"}}", File.ReadAllText(settings));

            string missing = Path.Combine(work, "missing.wav");
            (output, _) = Run($"-javaFilePath={gameFolder}", "-javaFileName=game.jar", $"-soundFilePath={missing}");
            Assert.Contains($"Error:\nSound file not found: {missing}\n", output);

            File.Delete(settings);
            (output, _) = Run("", new Dictionary<string, string> { ["NAUDIO_NO_DEVICE"] = "1" },
                $"-javaFilePath={gameFolder}", "-javaFileName=game.jar", $"-soundFilePath={sound}");
            Assert.Matches("(?s)Output:\nUsername: \n.*Closing\n", output);
            Assert.True(File.Exists(settings));
        }

        [Fact]
        public void PromptsForAllValuesWhenAPathIsMissing()
        {
            // No sound path is given, so all four values are read from standard input in this
            // order, and the prompted Alex replaces -username=Bob.
            var (output, _) = Run($"{gameFolder}\ngame.jar\n{sound}\nAlex\n", new Dictionary<string, string>(),
                $"-javaFilePath={gameFolder}", "-javaFileName=game.jar", "-username=Bob");

            Assert.Contains("Please enter your username: ", output);
            Assert.Contains("Username: Alex\n", output);
        }

        [Fact]
        public void RefusesMissingJarAndNatives()
        {
            var (output, _) = Run($"-javaFilePath={gameFolder}", "-javaFileName=missing.jar", $"-soundFilePath={sound}");
            Assert.Contains("Invalid file path.", output);
            Assert.DoesNotContain("Running...", output);

            Directory.Delete(Path.Combine(gameFolder, "natives"));
            (output, _) = Run($"-javaFilePath={gameFolder}", "-javaFileName=game.jar", $"-soundFilePath={sound}");
            Assert.Contains("Natives not found.", output);
            Assert.DoesNotContain("Running...", output);
            // Neither failed validation above writes settings.
            Assert.False(File.Exists(settings));
        }

        [Fact]
        public void JavaNotOnPathIsReportedAndSettingsAreStillSaved()
        {
            // Limiting PATH to the work folder leaves no java executable to start.
            var (output, _) = Run("", new Dictionary<string, string> { ["PATH"] = work },
                $"-javaFilePath={gameFolder}", "-javaFileName=game.jar", $"-soundFilePath={sound}");

            Assert.Contains("An error occurred:", output);
            Assert.True(File.Exists(settings));
        }

        [Fact]
        public void ShowsDiscordPresenceWhileTheGameRuns()
        {
            var environment = new Dictionary<string, string> { ["XDG_RUNTIME_DIR"] = work };
            using Process discord = Start("Discord.dll", environment, new string[0]);
            // Waiting for this line ensures the socket is bound before the launcher tries to
            // connect.
            Assert.StartsWith("Listening on", discord.StandardOutput.ReadLine());

            var (output, _) = Run("", environment, $"-javaFilePath={gameFolder}", "-javaFileName=game.jar", $"-soundFilePath={sound}");
            // Killing the listener closes its output, so the ReadToEnd below returns.
            discord.Kill();

            Assert.Contains("Discord RPC is ready.", output);
            Assert.Contains("Presence: details \"Playing Minecraft\", state \"In Launcher\", large image \"minecraft_logo\"", discord.StandardOutput.ReadToEnd());
        }
    }
}
