// Stand-in for the You42 backend SDK (and its server): Manager (start, stop). Not the vendor's code.
using System;
using UnityEngine;
using You42.Logging;

namespace You42
{
    /// <summary>Starts and stops the SDK's connection to its (local, in-process) server.</summary>
    public static class Manager
    {
        public enum ResponseTypes
        {
            SUCCESS,
            FAILED,
            FAILED_USER_EXISTS,
            FAILED_BINDING_EXISTS
        }

        public static bool Initialized { get; private set; }
        public static bool Online { get; private set; }

        /// <summary>Calls onUpdateRequired when the server asks for a newer client, else goes online and calls onInit.</summary>
        public static void Init(Action onInit, Action onUpdateRequired)
        {
            if (LocalServer.UpdateRequired())
            {
                Log.Info("Client " + Application.version + " is too old; the server requires " + LocalServer.RequiredClientVersion + ".");
                onUpdateRequired();
                return;
            }

            Initialized = true;
            Online = true;
            Log.Info("Initialized, server folder " + LocalServer.Folder);
            onInit();
        }

        /// <summary>Logs out and goes offline, then calls cb.</summary>
        public static void Shutdown(Action cb)
        {
            LocalServer.LoggedInId = null;
            Initialized = false;
            Online = false;
            Log.Info("Shut down.");
            cb();
        }
    }
}
