/*
 * Holds server and user connection details as plain settable strings; the constructor leaves every
 * value null.
 */
using System;

namespace injector
{
    public class ServerInfo
    {
        public string Domain { get; set; }
        public string UserDomain { get; set; }
        public string Version { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public ServerInfo()
        {
            
        }
    }
}
