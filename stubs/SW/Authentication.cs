// Stand-in for the SW stamping SDK's SW.Services.Authentication: signs in with the account's user and password
// and returns the token the other services send. Client side only (see Servicio.cs).

namespace SW.Services.Authentication
{
    public class Authentication : Services
    {
        public Authentication(string url, string user, string password) : base(url, user, password)
        {
        }

        public AuthResponse GetToken()
        {
            return Enviar<AuthResponse>("/security/authenticate", "application/json", new byte[0], solicitud =>
            {
                solicitud.Headers["user"] = User;
                solicitud.Headers["password"] = Password;
            });
        }
    }

    public class AuthResponse : Response
    {
        public Data_Token data { get; set; }
    }

    public class Data_Token
    {
        public string token { get; set; }
    }
}
