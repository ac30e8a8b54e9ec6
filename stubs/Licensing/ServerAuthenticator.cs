// Stand-in for the licence-server client the server's connection listener asks before it listens
// and on each cycle. No licence server can be reached here, so it always refuses.
using ESBasic;

namespace Licensing
{
    public class ServerAuthenticator
    {
        public ServerAuthenticator(string authKey, bool securityDogMode)
        {
        }

        /// <summary>
        /// Raised with (this server instance authorized, a licence endpoint answered).
        /// </summary>
        public event CbGeneric<bool, bool> AuthorizationChecked;

        /// <summary>
        /// Asks the licence server; the answer is always a refusal.
        /// </summary>
        public void Start()
        {
            this.AuthorizationChecked?.Invoke(false, false);
        }

        public bool VerifyInstance()
        {
            return false;
        }

        public bool IsAuthorized()
        {
            return false;
        }
    }
}
