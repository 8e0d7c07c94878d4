/*
 * Points Settings.UrlSite at a loopback port that nothing listens on and checks that
 * LoadTemplateManager still returns, with both template lists empty.
 */
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DalnoLin.Tests
{
    public class TemplateManagerTests
    {
        [Fact]
        public void LoadTemplateManager_WithoutSite_GivesEmptyLists()
        {
            TestSetup.NewDataFolder();
            // Binding to port 0 lets the system pick a free port, and stopping the listener right
            // away leaves that port closed for the request.
            TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            _listener.Start();
            int _closedPort = ((IPEndPoint)_listener.LocalEndpoint).Port;
            _listener.Stop();
            Settings.UrlSite = "http://127.0.0.1:" + _closedPort;

            TemplateManager _manager = TemplateManager.LoadTemplateManager();

            Assert.Empty(_manager.TemplateList);
            Assert.Empty(_manager.AuthorizeTemplateList);
        }
    }
}
