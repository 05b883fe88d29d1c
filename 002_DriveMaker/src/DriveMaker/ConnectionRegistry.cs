/*
 * Keeps a process-wide list of NetworkDrive objects that Map has connected, so that DisconnectAll
 * can cancel them all together; every access locks the list.
 */
using System.Collections.Generic;

namespace DriveMaker
{
    //
    // Static registry of active network connection objects
    //
    public class ConnectionRegistry
    {
        private static List<NetworkDrive> connections = new List<NetworkDrive>();

        public static void AddConnection(NetworkDrive connection)
        {
            if (connections != null)
            {
                lock (connections)
                {
                    connections.Add(connection);
                }
            }
        }

        public static void DisconnectAll()
        {
            if (connections != null)
            {
                lock (connections)
                {
                    // Disconnect results are ignored and the list is cleared regardless. An object
                    // added twice is cancelled once, because its second call finds isConnected
                    // false and returns true.
                    foreach (NetworkDrive drive in connections)
                    {
                        // Disconnect all of them
                        drive.Disconnect();
                    }
                    connections.Clear();
                }
            }
        }
    }
}
