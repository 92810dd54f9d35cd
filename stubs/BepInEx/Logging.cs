// A stand-in for the host's logger (BepInEx is served by no registry here): only what the patcher calls.
using System;

namespace BepInEx.Logging {

    public static class Logger {
        public static ManualLogSource CreateLogSource(string sourceName) {
            return new ManualLogSource(sourceName);
        }
    }

    public class ManualLogSource {
        readonly string sourceName;

        public ManualLogSource(string sourceName) {
            this.sourceName = sourceName;
        }

        // Writes the line to the console, tagged with its source's name.
        public void LogInfo(object data) {
            Console.WriteLine($"[Info: {sourceName}] {data}");
        }
    }
}
