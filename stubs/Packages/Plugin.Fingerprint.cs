// Plain stand-in for the NuGet package Plugin.Fingerprint, which the registry does not serve. Only
// the members that the app calls. The phone that the device stand-in plays has no fingerprint
// reader: availability is NoSensor and an authentication ends NotAvailable.
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAvailability
    {
        Available,
        NoSensor
    }

    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        TooManyAttempts,
        UnknownError,
        NotAvailable,
        Denied
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public FingerprintAuthenticationResultStatus Status { get; set; }

        public bool Authenticated
        {
            get { return Status == FingerprintAuthenticationResultStatus.Succeeded; }
        }
    }

    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        static readonly IFingerprint current = new NoSensorFingerprint();

        public static IFingerprint Current
        {
            get { return current; }
        }

        /// <summary>
        /// A phone without a fingerprint reader.
        /// </summary>
        sealed class NoSensorFingerprint : IFingerprint
        {
            public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false)
            {
                // This stub always reports NoSensor, whatever the argument, while the package asks
                // the device for its sensor.
                return Task.FromResult(FingerprintAvailability.NoSensor);
            }

            public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
            {
                ArgumentNullException.ThrowIfNull(authRequestConfig);
                cancellationToken.ThrowIfCancellationRequested();

                // This stub ends at once with NotAvailable and shows no prompt, while the package
                // shows the system's authentication dialog.
                return Task.FromResult(new FingerprintAuthenticationResult
                {
                    Status = FingerprintAuthenticationResultStatus.NotAvailable
                });
            }
        }
    }
}
