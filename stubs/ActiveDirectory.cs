// Stand-in for the Azure AD sign-in service (Microsoft.IdentityModel.Clients.ActiveDirectory),
// whose fixed sign-in host can't be reached here. It refuses a client without an ID or a secret;
// otherwise it issues a bearer token that carries the tenant (the authority's last segment), the
// client ID and the resource, as Base64 of "tid=..&appid=..&aud=..".
using System;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public class AuthenticationContext
    {
        private readonly string m_strTenant;

        public AuthenticationContext(string authority, bool validateAuthority)
        {
            string strAuthority = authority.TrimEnd('/');
            m_strTenant = strAuthority.Substring(strAuthority.LastIndexOf('/') + 1);
        }

        public Task<AuthenticationResult> AcquireTokenAsync(string resource, ClientCredential clientCredential)
        {
            if (string.IsNullOrEmpty(clientCredential.ClientId) || string.IsNullOrEmpty(clientCredential.Secret))
            {
                throw new InvalidOperationException("invalid_client: the client ID and secret are required to sign in to tenant " + m_strTenant);
            }
            string strClaims = "tid=" + Uri.EscapeDataString(m_strTenant) + "&appid=" + Uri.EscapeDataString(clientCredential.ClientId) + "&aud=" + Uri.EscapeDataString(resource);
            return Task.FromResult(new AuthenticationResult(Convert.ToBase64String(Encoding.UTF8.GetBytes(strClaims))));
        }
    }

    public class ClientCredential
    {
        public ClientCredential(string clientId, string clientSecret)
        {
            ClientId = clientId;
            Secret = clientSecret;
        }

        internal string ClientId { get; private set; }
        internal string Secret { get; private set; }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; private set; }
    }
}
