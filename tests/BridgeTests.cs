/*
 * Runs ScriptBridge against a temporary application-data folder that the constructor wipes before
 * every test, because xUnit builds a new class instance for each test. The tests check the
 * exchange files under MetaQuotes/Terminal/Common/Files, the settings and key files kept beside
 * the exe, and the Expert Advisor copied into terminal Experts folders. The last test checks that
 * the embedded page and the bridge's public methods match each other exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace JarvisGoldSaaS.Tests
{
    /// <summary>
    /// Calls ScriptBridge as the page does. Application data (XDG_CONFIG_HOME under Mono) points
    /// at a temporary folder that every test starts empty; the files kept beside the exe are
    /// removed too.
    /// </summary>
    public class BridgeTests
    {
        private static readonly string AppData = Path.Combine(Path.GetTempPath(), "jarvis_tests_appdata");
        /// <summary>
        /// Built from AppData, so it only points at the redirected folder if the bridge resolves
        /// application data through XDG_CONFIG_HOME.
        /// </summary>
        private static readonly string Common = Path.Combine(AppData, "MetaQuotes", "Terminal", "Common", "Files");
        private readonly ScriptBridge _bridge = new ScriptBridge(null);

        public BridgeTests()
        {
            // This has to be set before any bridge call, or ApplicationData resolves to the real
            // user folder and the deletes below miss the files the tests read.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
            if (Directory.Exists(AppData)) Directory.Delete(AppData, true);
            Directory.CreateDirectory(AppData);
            // File.Delete does nothing when the file is absent, so a first run with no leftover
            // files still passes.
            File.Delete(BesideExe("gold_saas_config.json"));
            File.Delete(BesideExe("gemini_api_key.dat"));
        }

        private static string BesideExe(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        [Fact]
        public void DeviceIdIsAStableSha256()
        {
            string id = _bridge.GetDeviceHwid();
            // Sixty-four uppercase hex digits hold 32 bytes, the length of a SHA-256 digest; the
            // second call must return the same id.
            Assert.Matches("^[0-9A-F]{64}$", id);
            Assert.Equal(id, _bridge.GetDeviceHwid());
        }

        [Fact]
        public void ConfigIsEmptyWhenMissingAndRoundTrips()
        {
            // A missing config must give an empty string, not null, and the saved text must come
            // back unchanged.
            Assert.Equal("", _bridge.LoadConfig());
            string json = "{\"symbol\":\"XAUUSD\",\"lot\":0.02,\"sound\":false}";
            _bridge.SaveConfig(json);
            Assert.Equal(json, _bridge.LoadConfig());
        }

        [Fact]
        public void ApiKeyIsKeptProtectedAndABlankKeepsIt()
        {
            Assert.Equal("", _bridge.LoadGeminiApiKey());
            _bridge.SaveGeminiApiKey("AIzaTestKey123456");
            Assert.Equal("AIzaTestKey123456", _bridge.LoadGeminiApiKey());
            // The raw file is decoded only to search it; the plain key must not appear in the
            // bytes on disk.
            string stored = Encoding.UTF8.GetString(File.ReadAllBytes(BesideExe("gemini_api_key.dat")));
            Assert.DoesNotContain("AIzaTestKey123456", stored);

            // Saving a blank key must leave the stored key as it was, not erase it.
            _bridge.SaveGeminiApiKey("");
            Assert.Equal("AIzaTestKey123456", _bridge.LoadGeminiApiKey());
        }

        [Fact]
        public void TelemetryIsMissingLiveOrInactive()
        {
            Assert.Equal("{\"disconnected\":true,\"reason\":\"FILE_NOT_FOUND\"}", _bridge.GetMt5Telemetry());

            Directory.CreateDirectory(Common);
            string f = Path.Combine(Common, "jarvis_mt5_telemetry.json");
            File.WriteAllText(f, "{\"bid\":2000.5}");
            Assert.Equal("{\"bid\":2000.5}", _bridge.GetMt5Telemetry());

            // Backdating the write time by six seconds makes the same file count as stale, so the
            // reason switches from FILE_NOT_FOUND to MT5_INACTIVE.
            File.SetLastWriteTimeUtc(f, DateTime.UtcNow.AddSeconds(-6));
            Assert.Equal("{\"disconnected\":true,\"reason\":\"MT5_INACTIVE\"}", _bridge.GetMt5Telemetry());
        }

        [Fact]
        public void SignalIsWrittenAndResultIsReadOnce()
        {
            string signal = "{\"action\":\"BUY\",\"symbol\":\"XAUUSD\",\"lot\":0.01}";
            // The constructor wiped Common, so the bridge must create that folder itself before
            // the read on the next line can succeed.
            Assert.Equal("OK", _bridge.WriteMt5Signal(signal));
            Assert.Equal(signal, File.ReadAllText(Path.Combine(Common, "jarvis_mt5_signal.json")));

            Assert.Equal("", _bridge.ReadMt5Result());
            File.WriteAllText(Path.Combine(Common, "jarvis_mt5_result.json"), "{\"ticket\":1}");
            // The first read returns the result and consumes it, so the next read is empty again.
            Assert.Equal("{\"ticket\":1}", _bridge.ReadMt5Result());
            Assert.Equal("", _bridge.ReadMt5Result());
        }

        [Fact]
        public void EaIsInstalledIntoEveryExpertsFolder()
        {
            Assert.Equal("NO_EXPERTS_FOLDER", _bridge.InstallEaToMt5());

            string one = Path.Combine(AppData, "MetaQuotes", "Terminal", "AAAA", "MQL5", "Experts");
            string two = Path.Combine(AppData, "MetaQuotes", "Terminal", "BBBB", "MQL5", "Experts");
            Directory.CreateDirectory(one);
            // Three folders qualify here: each terminal's Experts folder and the Advisors
            // subfolder under BBBB. The expected count of 3 shows that subfolders are included.
            Directory.CreateDirectory(Path.Combine(two, "Advisors"));
            Assert.Equal("INSTALLED_3", _bridge.InstallEaToMt5());

            byte[] embedded;
            using (Stream s = typeof(ScriptBridge).Assembly.GetManifestResourceStream("JarvisGoldBridge.ex5"))
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                embedded = ms.ToArray();
            }
            foreach (string dir in new[] { one, two, Path.Combine(two, "Advisors") })
            {
                // Each copy must match the embedded resource byte for byte.
                Assert.Equal(embedded, File.ReadAllBytes(Path.Combine(dir, "JarvisGoldBridge.ex5")));
            }
        }

        [Fact]
        public void EmbeddedPageCallsEveryBridgeMethodAndIconLoads()
        {
            Assembly exe = typeof(ScriptBridge).Assembly;
            string page;
            using (StreamReader sr = new StreamReader(exe.GetManifestResourceStream("gold_widget_saas.html"), Encoding.UTF8))
            {
                page = sr.ReadToEnd();
            }
            // Collects every window.external.Name( call in the page; a name that is called more
            // than once still counts once.
            HashSet<string> called = new HashSet<string>(Regex.Matches(page, @"window\.external\.(\w+)\(")
                .Cast<Match>().Select(m => m.Groups[1].Value));
            HashSet<string> methods = new HashSet<string>(typeof(ScriptBridge)
                .GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(m => m.Name));
            // Comparing the two sorted sets fails both when the page calls a method the bridge
            // lacks and when the bridge has a method the page never calls.
            Assert.Equal(methods.OrderBy(n => n), called.OrderBy(n => n));

            using (Stream s = exe.GetManifestResourceStream("app.ico"))
            using (Icon icon = new Icon(s))
            {
                Assert.Equal(32, icon.Width);
            }
        }
    }
}
