using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using FXAutoCutPro.Infrastructure;
using FXAutoCutPro.Stubs;
using Xunit;

namespace FXAutoCutPro.Tests
{
    /// <summary>
    /// Licence and updates against the stand-in server, started on a free local port with a
    /// folder of its own, and pointed at through ServerUrl as a user would.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, deleted in Dispose.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("fxautocut-server-").FullName;
        private readonly StubServer _server;

        public ServerTests()
        {
            _server = new StubServer(FreePort(), _folder);
            // The settings are static and shared, so this also redirects every other caller until
            // the next test sets it.
            SettingsManager.Current.ServerUrl = _server.Url + "/";
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_folder, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. It is released again so the server can
            // bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static string SignWithOtherKey(byte[] data)
        {
            // A fresh 2048-bit key on every call, so the signature never matches the program's
            // keys.
            using var rsa = RSA.Create(2048);
            return Convert.ToBase64String(rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        /// <summary>
        /// Size and hash match the file written; Signature is left unset.
        /// </summary>
        private ReleaseManifest Release(byte[] file)
        {
            File.WriteAllBytes(Path.Combine(_folder, "app-9.9.9.exe"), file);
            return new ReleaseManifest
            {
                Version = "9.9.9", Size = file.Length, Url = _server.Url + "/updates/app-9.9.9.exe",
                Sha256 = Convert.ToHexString(SHA256.HashData(file)),
            };
        }

        [Fact]
        public async Task SignIn_IsRefusedWithTheServersMessage_AndStaysSignedOut()
        {
            var licence = new LicenseService();
            var code = await licence.StartSignInAsync();
            // The verification URL is built from the origin the request reached.
            Assert.StartsWith(PlatformClient.Server + "/", code.VerificationUrl);

            var ex = await Assert.ThrowsAsync<InvalidOperationException>(() => licence.WaitForApprovalAsync(code, CancellationToken.None));
            Assert.Equal(StubServer.Refusal, ex.Message);
            Assert.Equal(LicenseState.SignedOut, licence.State);
            Assert.False(licence.IsLicensed);
        }

        [Fact]
        public void StoredLicence_NotSignedByTheLicenceKey_IsIgnored()
        {
            var payload = JsonSerializer.SerializeToUtf8Bytes(new
            {
                name = "Test", email = "test@example.com",
                expires = DateTime.UtcNow.AddYears(1), @checked = DateTime.UtcNow, offlineDays = 30,
            });
            // DataDir lies under the temporary folder that TestEnvironment sets.
            Directory.CreateDirectory(AppPaths.DataDir);
            File.WriteAllText(AppPaths.LicenseFile, JsonSerializer.Serialize(new
            {
                payload = Convert.ToBase64String(payload), signature = SignWithOtherKey(payload),
            }));

            var licence = new LicenseService();

            Assert.Equal(LicenseState.SignedOut, licence.State);
            Assert.False(licence.SignedIn);
            Assert.Null(licence.CustomerName);
            // Removed so that later tests start without a stored licence.
            File.Delete(AppPaths.LicenseFile);
        }

        [Fact]
        public async Task ServerRequiresLicence_TrueFromTheServer_NullWithNoServer()
        {
            Assert.True(await LicenseService.ServerRequiresLicenseAsync());
            // A fresh port with nothing listening: no answer gives null, not false.
            SettingsManager.Current.ServerUrl = "http://127.0.0.1:" + FreePort();
            Assert.Null(await LicenseService.ServerRequiresLicenseAsync());
        }

        [Fact]
        public void AllowedServer_IsTheServerAndBelowItsSlashOnly()
        {
            Assert.True(PlatformClient.IsAllowedServer(_server.Url));
            Assert.True(PlatformClient.IsAllowedServer(_server.Url + "/account"));
            // Appending 0 changes the port, e.g. 5123 becomes 51230, so only the text prefix
            // matches.
            Assert.False(PlatformClient.IsAllowedServer(_server.Url + "0/account"));
            Assert.False(PlatformClient.IsAllowedServer("https://product.example/account"));
        }

        [Fact]
        public async Task Check_RejectsAManifestNotSignedByTheReleaseKey()
        {
            var m = Release(new byte[] { 1, 2, 3 });
            m.Signature = SignWithOtherKey(Encoding.UTF8.GetBytes(m.SignedText()));
            File.WriteAllText(Path.Combine(_folder, "stable.json"), JsonSerializer.Serialize(m));

            // A bad signature gives null rather than an exception.
            Assert.Null(await Updater.CheckAsync("stable"));
        }

        [Fact]
        public async Task Download_ReturnsAMatchingFile_AndDeletesOneThatDoesNotMatch()
        {
            var bytes = RandomNumberGenerator.GetBytes(300000);
            var m = Release(bytes);
            double last = 0;
            var path = await Updater.DownloadAsync(m, new SyncProgress(p => last = p));
            Assert.Equal(bytes, File.ReadAllBytes(path));
            Assert.Equal(1.0, last);

            // The hash of other data. A failed download must leave no file at the path the first
            // download returned.
            m.Sha256 = Convert.ToHexString(SHA256.HashData(new byte[] { 9 }));
            await Assert.ThrowsAsync<InvalidDataException>(() => Updater.DownloadAsync(m));
            Assert.False(File.Exists(path));
        }

        /// <summary>
        /// Reports on the caller's thread, unlike Progress, so the last value is there at once.
        /// </summary>
        private sealed class SyncProgress : IProgress<double>
        {
            private readonly Action<double> _report;
            public SyncProgress(Action<double> report) { _report = report; }
            public void Report(double value) { _report(value); }
        }
    }
}
