using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// One release on a channel, as the server's "/updates/{channel}.json" describes it. Signature
    /// is the base64 RSA SHA-256 PKCS#1 signature, with the release key, of SignedText.
    /// </summary>
    public sealed class ReleaseManifest
    {
        public string Version { get; set; }
        public string Notes { get; set; }
        public long Size { get; set; }
        public bool Mandatory { get; set; }
        public string Url { get; set; }
        public string Sha256 { get; set; }
        public string Signature { get; set; }

        /// <summary>
        /// Version, Url, lower-case Sha256, Size and Mandatory (1 or 0), one per line. Notes are
        /// shown only and left out.
        /// </summary>
        public string SignedText()
        {
            return string.Join("\n", Version, Url, (Sha256 ?? "").ToLowerInvariant(),
                Size.ToString(CultureInfo.InvariantCulture), Mandatory ? "1" : "0");
        }
    }

    /// <summary>
    /// Finds, downloads and applies signed updates from the program's server.
    /// </summary>
    public static class Updater
    {
        private static string DownloadFile { get { return Path.Combine(AppPaths.UpdatesDir, "FXAutoCutPro-update.exe"); } }

        /// <summary>
        /// The channel's manifest when it verifies with the release key, is newer than this
        /// version and downloads from the allowed server; null otherwise, with a log line.
        /// </summary>
        public static async Task<ReleaseManifest> CheckAsync(string channel)
        {
            var m = await PlatformClient.GetAsync<ReleaseManifest>("/updates/" + Uri.EscapeDataString(channel ?? "stable") + ".json");
            if (m == null) return null;
            if (!PublicKeys.Verifies(PublicKeys.Release, Encoding.UTF8.GetBytes(m.SignedText()), m.Signature))
            {
                Logger.Info("Update manifest for '" + channel + "' rejected: its signature is not the release key's.");
                return null;
            }
            Version offered;
            if (!System.Version.TryParse(m.Version, out offered) || offered <= System.Version.Parse(App.Version))
            {
                Logger.Info("No update: V" + m.Version + " is not newer than V" + App.Version + ".");
                return null;
            }
            if (!PlatformClient.IsAllowedServer(m.Url))
            {
                Logger.Info("Update V" + m.Version + " rejected: its download is not on " + PlatformClient.Server + ".");
                return null;
            }
            return m;
        }

        /// <summary>
        /// Downloads into AppPaths.UpdatesDir, reporting a fraction from 0 to 1, and returns the
        /// file's path. A size or SHA-256 mismatch deletes the file and throws.
        /// </summary>
        public static async Task<string> DownloadAsync(ReleaseManifest m, IProgress<double> progress = null)
        {
            Directory.CreateDirectory(AppPaths.UpdatesDir);
            var path = DownloadFile;
            try
            {
                using (var response = await PlatformClient.Http.GetAsync(m.Url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                    long total = 0;
                    using (var input = await response.Content.ReadAsStreamAsync())
                    using (var output = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        int read;
                        while ((read = await input.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await output.WriteAsync(buffer, 0, read);
                            hash.AppendData(buffer, 0, read);
                            total += read;
                            if (progress != null && m.Size > 0) progress.Report(Math.Min(1.0, (double)total / m.Size));
                        }
                    }
                    var sha = Convert.ToHexString(hash.GetHashAndReset());
                    if (total != m.Size || !string.Equals(sha, m.Sha256, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidDataException("The downloaded update does not match its release (size or SHA-256), so it was deleted. Try again later.");
                }
            }
            catch
            {
                try { File.Delete(path); } catch (Exception ex) { Logger.Error("Could not delete the failed download", ex); }
                throw;
            }
            Logger.Info("Update V" + m.Version + " downloaded to " + path);
            return path;
        }

        /// <summary>
        /// Renames the running exe aside (a running exe can't be overwritten), moves the new file
        /// into its place and starts it. False when the file could not be replaced.
        /// </summary>
        public static bool ApplyAndRestart(string path, ReleaseManifest m)
        {
            var exe = Installer.CurrentExe;
            var old = exe + ".old";
            try
            {
                if (File.Exists(old)) File.Delete(old);
                File.Move(exe, old);
                try { File.Move(path, exe); }
                catch { File.Move(old, exe); throw; }
            }
            catch (Exception ex)
            {
                Logger.Error("Update V" + m.Version + " could not replace " + exe, ex);
                return false;
            }
            // A copy that is not the installed one would open Setup without --portable.
            var args = Installer.RunningInstalled ? "--updated" : "--updated --portable";
            Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
            Logger.Info("Update V" + m.Version + " applied; restarting with " + args);
            return true;
        }

        /// <summary>
        /// Removes the renamed old exe and any download left from the last update.
        /// </summary>
        public static void CleanupAfterUpdate()
        {
            try
            {
                var old = Installer.CurrentExe + ".old";
                if (File.Exists(old)) File.Delete(old);
                if (File.Exists(DownloadFile)) File.Delete(DownloadFile);
            }
            catch (Exception ex) { Logger.Info("Update cleanup left files behind: " + ex.Message); }
        }
    }
}
