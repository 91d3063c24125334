// Stand-in for the client of PostcardDesk's licence server (ProductConfig.LicenseServerUrl), which is
// not part of this repository: it answers every call as a server that refuses it would, so no
// activation, trial, validation or deactivation ever succeeds.
using System.Net;
using PostcardDesk.Core.Licensing;

namespace PostcardDesk.Stubs;

public sealed class RefusingLicenseServerClient : ILicenseServerClient
{
    public Task<ServerActivation> ActivateAsync(string email, string key, string deviceFingerprint, CancellationToken ct = default) =>
        Task.FromResult(new ServerActivation(false, null, null));

    public Task<ServerValidation> ValidateAsync(string rawToken, CancellationToken ct = default) =>
        Task.FromResult(new ServerValidation(false, null, 0, null));

    public Task DeactivateAsync(string rawToken, CancellationToken ct = default) => Task.FromException(Refusal());

    public Task RequestTrialAsync(string email, CancellationToken ct = default) => Task.FromException(Refusal());

    private static HttpRequestException Refusal() =>
        new("The licence server refused the request.", null, HttpStatusCode.Forbidden);
}
