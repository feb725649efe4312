using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// A code the user approves in the browser at VerificationUrl; the program polls with
    /// DeviceCode every Interval seconds until the sign-in ends or ExpiresIn seconds pass.
    /// </summary>
    public sealed class SignInCode
    {
        public string DeviceCode { get; set; }
        public string UserCode { get; set; }
        public string VerificationUrl { get; set; }
        public int Interval { get; set; }
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// A licence as the server signs it: Payload is base64 JSON (name, email, expires, checked,
    /// offlineDays), Signature its RSA SHA-256 PKCS#1 signature with the licence key, base64.
    /// </summary>
    public sealed class SignedLicence
    {
        public string Payload { get; set; }
        public string Signature { get; set; }
    }

    /// <summary>
    /// Device sign-in and the stored licence. A licence counts only once it verifies with
    /// PublicKeys.Licence, both when the server sends it and when it is loaded from disk.
    /// </summary>
    public sealed class LicenseService
    {
        private sealed class LicenceData
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public DateTime Expires { get; set; }
            /// <summary>When the server last confirmed the licence.</summary>
            public DateTime Checked { get; set; }
            /// <summary>How long the licence may go without the server's confirmation.</summary>
            public int OfflineDays { get; set; }
        }

        private sealed class ServerAnswer
        {
            public string Status { get; set; }
            public string Message { get; set; }
            public SignedLicence Licence { get; set; }
        }

        private SignedLicence _signed;
        private LicenceData _data;

        /// <summary>
        /// Raised after every change of the stored licence, on whatever thread made it.
        /// </summary>
        public event Action Changed;

        public LicenseService()
        {
            try
            {
                if (!File.Exists(AppPaths.LicenseFile)) return;
                var signed = JsonSerializer.Deserialize<SignedLicence>(File.ReadAllText(AppPaths.LicenseFile), PlatformClient.Json);
                _data = Verify(signed);
                if (_data != null) _signed = signed;
                else Logger.Info("The stored licence does not verify and is ignored.");
            }
            catch (Exception ex) { Logger.Error("The stored licence could not be read", ex); }
        }

        public LicenseState State
        {
            get
            {
                if (_data == null) return LicenseState.SignedOut;
                var now = DateTime.UtcNow;
                if (now > _data.Expires) return LicenseState.Expired;
                if (now - _data.Checked > TimeSpan.FromDays(_data.OfflineDays)) return LicenseState.NeedsCheck;
                return LicenseState.Valid;
            }
        }

        public bool IsLicensed { get { return State == LicenseState.Valid; } }
        public bool SignedIn { get { return _data != null; } }
        public string CustomerName { get { return _data?.Name; } }
        public string CustomerEmail { get { return _data?.Email; } }

        public string StatusText
        {
            get
            {
                switch (State)
                {
                    case LicenseState.Valid: return "Licence valid until " + _data.Expires.ToLocalTime().ToString("d");
                    case LicenseState.Expired: return "Licence expired on " + _data.Expires.ToLocalTime().ToString("d");
                    case LicenseState.NeedsCheck: return "Licence not checked online since " + _data.Checked.ToLocalTime().ToString("d") + ": connect and check it";
                    default: return "Not signed in";
                }
            }
        }

        public Task<SignInCode> StartSignInAsync()
        {
            return PlatformClient.PostAsync<SignInCode>("/api/device/start",
                new { device = Environment.MachineName, app = App.Version });
        }

        /// <summary>
        /// Polls until the sign-in is approved (the licence is then stored), refused or expired
        /// (both throw with the server's message). Cancelling throws OperationCanceledException.
        /// </summary>
        public async Task WaitForApprovalAsync(SignInCode code, CancellationToken token)
        {
            var deadline = DateTime.UtcNow.AddSeconds(code.ExpiresIn > 0 ? code.ExpiresIn : 600);
            while (true)
            {
                await Task.Delay(TimeSpan.FromSeconds(Math.Max(1, code.Interval)), token);
                var answer = await PlatformClient.PostAsync<ServerAnswer>("/api/device/poll", new { deviceCode = code.DeviceCode }, token);
                if (answer.Status == "approved") { Store(answer.Licence); return; }
                if (answer.Status != "pending")
                    throw new InvalidOperationException(answer.Message ?? "The sign-in was not approved.");
                if (DateTime.UtcNow > deadline)
                    throw new InvalidOperationException("The sign-in code expired. Sign in again.");
            }
        }

        /// <summary>
        /// Renews the stored licence from the server; does nothing while signed out.
        /// </summary>
        public async Task RefreshAsync()
        {
            if (_signed == null) return;
            var answer = await PlatformClient.PostAsync<ServerAnswer>("/api/licence/refresh", new { licence = _signed });
            Store(answer.Licence);
        }

        /// <summary>
        /// Releases this PC on the server, then forgets the licence here.
        /// </summary>
        public async Task SignOutAsync()
        {
            if (_signed != null)
                await PlatformClient.PostAsync<ServerAnswer>("/api/licence/signout", new { licence = _signed });
            _signed = null;
            _data = null;
            if (File.Exists(AppPaths.LicenseFile)) File.Delete(AppPaths.LicenseFile);
            Logger.Info("Signed out.");
            Changed?.Invoke();
        }

        /// <summary>
        /// The server's answer, or null when it can't be had.
        /// </summary>
        public static async Task<bool?> ServerRequiresLicenseAsync()
        {
            try
            {
                var answer = await PlatformClient.GetAsync<JsonElement>("/api/licence/required");
                return answer.GetProperty("required").GetBoolean();
            }
            catch (Exception ex)
            {
                Logger.Info("Licence requirement not known: " + ex.Message);
                return null;
            }
        }

        private void Store(SignedLicence signed)
        {
            var data = Verify(signed);
            if (data == null) throw new InvalidDataException("The server sent a licence that does not verify. It was not stored.");
            Directory.CreateDirectory(AppPaths.DataDir);
            var tmp = AppPaths.LicenseFile + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(signed, PlatformClient.Json));
            File.Move(tmp, AppPaths.LicenseFile, true);
            _signed = signed;
            _data = data;
            Logger.Info("Licence stored: " + State);
            Changed?.Invoke();
        }

        /// <summary>
        /// The licence's data when its signature verifies with the licence key; null otherwise.
        /// </summary>
        private static LicenceData Verify(SignedLicence signed)
        {
            try
            {
                var payload = Convert.FromBase64String(signed.Payload);
                if (!PublicKeys.Verifies(PublicKeys.Licence, payload, signed.Signature)) return null;
                return JsonSerializer.Deserialize<LicenceData>(payload, PlatformClient.Json);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
