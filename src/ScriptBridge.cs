/*
 * Exposes host services to the page's script: a hashed machine identifier, a JSON config file and
 * a user-encrypted API key beside the executable, external links, and sound alerts. It also
 * exchanges JSON files with a trading terminal through its shared Common\Files folder: the page
 * writes signals, reads telemetry and one-shot results, and can copy an embedded expert file into
 * every terminal Experts folder it finds. Most methods catch their own exceptions and report
 * through return strings such as "OK", "ERR_" plus the message, or an empty string.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace JarvisGoldSaaS
{
    /// <summary>
    /// ComVisible is needed so the WebBrowser can use this object as ObjectForScripting and expose
    /// its public methods to script.
    /// </summary>
    [ComVisible(true)]
    public class ScriptBridge
    {
        private MainForm _form;

        public ScriptBridge(MainForm form)
        {
            _form = form;
        }

        public string GetDeviceHwid()
        {
            try
            {
                // Machine name, user name and processor count form the base, and the registry
                // machine GUID is appended when readable, so the same machine and user give the
                // same input on each run.
                string raw = Environment.MachineName + "_" + Environment.UserName + "_" + Environment.ProcessorCount;
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Cryptography"))
                {
                    if (key != null)
                    {
                        object val = key.GetValue("MachineGuid");
                        if (val != null) raw += "_" + val.ToString();
                    }
                }
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(raw));
                    StringBuilder sb = new StringBuilder();
                    // SHA-256 gives 32 bytes, printed as 64 uppercase hex characters.
                    for (int i = 0; i < h.Length; i++) sb.Append(h[i].ToString("X2"));
                    return sb.ToString();
                }
            }
            catch
            {
                // On failure the result is "HWID-" plus eight hex digits from the machine name's
                // hash, a different format from the 64-character result.
                return "HWID-" + Environment.MachineName.GetHashCode().ToString("X8");
            }
        }

        public string LoadConfig()
        {
            try
            {
                string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gold_saas_config.json");
                if (File.Exists(p)) return File.ReadAllText(p, Encoding.UTF8);
            }
            catch { }
            // A missing file and a read error both return an empty string, so callers cannot tell
            // them apart.
            return "";
        }

        public string SaveConfig(string json)
        {
            try
            {
                string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gold_saas_config.json");
                // Overwrites the whole file with whatever text the page sends; no JSON validation
                // happens here.
                File.WriteAllText(p, json, Encoding.UTF8);
                return "OK";
            }
            catch (Exception ex)
            {
                return "ERR_" + ex.Message;
            }
        }

        public string SaveGeminiApiKey(string key)
        {
            try
            {
                // A null or empty key returns "OK" without touching the file, so a previously
                // saved key is kept.
                if (string.IsNullOrEmpty(key)) return "OK";
                byte[] keyBytes = Encoding.UTF8.GetBytes(key.Trim());
                // DPAPI with CurrentUser scope ties the bytes to this Windows user, so the file
                // cannot be decrypted under another account.
                byte[] protectedBytes = ProtectedData.Protect(keyBytes, null, DataProtectionScope.CurrentUser);
                string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gemini_api_key.dat");
                File.WriteAllBytes(p, protectedBytes);
                return "OK";
            }
            catch (Exception ex)
            {
                return "ERR_" + ex.Message;
            }
        }

        public string LoadGeminiApiKey()
        {
            try
            {
                string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gemini_api_key.dat");
                if (!File.Exists(p)) return "";
                byte[] protectedBytes = File.ReadAllBytes(p);
                // A file written by another user, or a corrupted one, makes Unprotect throw. That
                // ends in the empty return below, the same result as having no key.
                byte[] unprotectedBytes = ProtectedData.Unprotect(protectedBytes, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(unprotectedBytes);
            }
            catch { }
            return "";
        }

        public void OpenExnessDownload()
        {
            try
            {
                Process.Start("https://download.mql5.com/cdn/web/exness.technologies.ltd/mt5/exness5setup.exe");
            }
            catch { }
        }

        public void OpenLandingWeb()
        {
            try
            {
                Process.Start("https://gold.tellalor.uk");
            }
            catch { }
        }

        public string GetMt5Telemetry()
        {
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (!string.IsNullOrEmpty(appData))
                {
                    string f = Path.Combine(appData, "MetaQuotes\\Terminal\\Common\\Files\\jarvis_mt5_telemetry.json");
                    if (File.Exists(f))
                    {
                        DateTime lastWrite = File.GetLastWriteTimeUtc(f);
                        // Telemetry older than five seconds counts as stale: a file last written 7
                        // s ago reports MT5_INACTIVE instead of its contents. A future timestamp
                        // gives a negative age and passes as fresh.
                        if ((DateTime.UtcNow - lastWrite).TotalSeconds > 5)
                        {
                            return "{\"disconnected\":true,\"reason\":\"MT5_INACTIVE\"}";
                        }
                        return File.ReadAllText(f, Encoding.UTF8);
                    }
                }
            }
            catch { }
            // Reached when the AppData path or the file is missing, or when any read fails.
            return "{\"disconnected\":true,\"reason\":\"FILE_NOT_FOUND\"}";
        }

        public string InstallEaToMt5()
        {
            try
            {
                byte[] data = null;
                using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("JarvisGoldBridge.ex5"))
                {
                    if (s != null)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            s.CopyTo(ms);
                            data = ms.ToArray();
                        }
                    }
                }
                // Without the embedded file nothing is written.
                if (data == null || data.Length == 0) return "EA_RESOURCE_NOT_FOUND";

                int count = 0;
                // The set ignores case, so a folder found both by the scan and through a running
                // process is written only once.
                HashSet<string> paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase); // 중복 경로 방지

                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                
                // 1. 기존 Terminal 경로 스캔 및 Common 폴더 자동 생성
                if (!string.IsNullOrEmpty(appData))
                {
                    string commonFiles = Path.Combine(appData, "MetaQuotes\\Terminal\\Common\\Files");
                    if (!Directory.Exists(commonFiles))
                    {
                        // Creates the shared folder that holds the signal, telemetry and result
                        // files, even when no terminal is installed.
                        Directory.CreateDirectory(commonFiles); // force create!
                    }

                    string mt5Base = Path.Combine(appData, "MetaQuotes\\Terminal");
                    if (Directory.Exists(mt5Base))
                    {
                        string[] dirs = Directory.GetDirectories(mt5Base);
                        foreach (string d in dirs)
                        {
                            string expert = Path.Combine(d, "MQL5\\Experts");
                            // Each data folder's Experts directory and its Advisors subfolder both
                            // become targets when they exist.
                            if (Directory.Exists(expert)) paths.Add(expert);
                            
                            string advisors = Path.Combine(expert, "Advisors");
                            if (Directory.Exists(advisors)) paths.Add(advisors);
                        }
                    }
                }

                // 2. 실행 중인 terminal64 프로세스 경로 스캔
                try
                {
                    foreach (Process p in Process.GetProcessesByName("terminal64"))
                    {
                        try
                        {
                            // Reading MainModule can throw for a process it cannot access; only
                            // that process is skipped.
                            string exePath = p.MainModule.FileName;
                            string dir = Path.GetDirectoryName(exePath);
                            string expert = Path.Combine(dir, "MQL5\\Experts");
                            if (Directory.Exists(expert)) paths.Add(expert);
                        }
                        catch { }
                    }
                }
                catch { }

                // 3. 설치 실행
                foreach (string path in paths)
                {
                    try
                    {
                        string target = Path.Combine(path, "JarvisGoldBridge.ex5");
                        File.WriteAllBytes(target, data);
                        count++;
                    }
                    catch { }
                }

                // The count is of successful writes: for example, three folders with one locked
                // file give "INSTALLED_2", and zero successes give "NO_EXPERTS_FOLDER".
                return count > 0 ? "INSTALLED_" + count : "NO_EXPERTS_FOLDER";
            }
            catch (Exception ex)
            {
                return "ERR_" + ex.Message;
            }
        }

        public string WriteMt5Signal(string json)
        {
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string dir = Path.Combine(appData, "MetaQuotes\\Terminal\\Common\\Files");
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir); // force create
                }
                string f = Path.Combine(dir, "jarvis_mt5_signal.json");
                // Replaces any earlier signal that the terminal has not yet read.
                File.WriteAllText(f, json, Encoding.UTF8);
                return "OK";
            }
            catch (Exception ex)
            {
                return "ERR_" + ex.Message;
            }
        }

        public string ReadMt5Result()
        {
            try
            {
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string f = Path.Combine(appData, "MetaQuotes\\Terminal\\Common\\Files\\jarvis_mt5_result.json");
                if (File.Exists(f))
                {
                    string json = File.ReadAllText(f, Encoding.UTF8);
                    // Deleting after reading makes each result consumed once; if the delete fails,
                    // the same JSON is returned again on the next call.
                    try { File.Delete(f); } catch { } // 1회 소비
                    return json;
                }
            }
            catch { }
            return "";
        }

        public void PlaySiren(string type)
        {
            // Returns at once, because playback runs on a pool thread.
            SirenAudioEngine.PlaySirenPattern(type);
        }
    }
}
