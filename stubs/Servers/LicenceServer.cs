// Stand-in for the licence server (the API at Settings.APISite), which cannot be had here:
// it answers every request with a refusal (retCode 99) and never grants a licence.
using System.Net;

namespace DalnoLin.Servers
{
    public class LicenceServer : StandInServer
    {
        protected override void Handle(HttpListenerContext _context)
        {
            AnswerJson(_context, 200, "{\"retCode\":\"99\",\"retMsg\":\"Licence refusée\"}");
        }
    }
}
