/*
 * Passes sign-in and sign-out to the shared HTTPClientService: credentials go to /auth, and logout
 * either goes to /logout or stays local.
 */
using NorvaTec.Models;

namespace NorvaTec.Services;

public class AuthRestAPIClientService
{
    public readonly HTTPClientService http;

    public AuthRestAPIClientService(HTTPClientService _http)
    {
        this.http = _http;
    }

    public async Task<AuthResponse> Authenticate(AuthRequest authRequest)
    {
        return await this.http.AuthenticateWithCredentialsToURL("/auth", authRequest);
    }

    public void RemoteLogout()
    {
        // The call is not awaited, so this returns before the logout request finishes.
        _ = this.http.LogoutToUrl("/logout");
    }

    public void Logout()
    {
        this.http.LocalLogout();
    }
}
