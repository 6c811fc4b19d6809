// Stand-in for the You42 backend SDK (and its server): saved containers (local copies, sync with the server, metadata) and JSON. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using You42.Core.Shared.Models;
using You42.Logging;

namespace You42.Core.Client
{
    /// <summary>The player's containers: a local copy on the device and the account's copy on the server.</summary>
    public static class Data
    {
        /// <summary>Syncs a container: the local copy is uploaded (when logged in) and answered; without one, the server copy is kept locally and answered; else null.</summary>
        public static void Update<T>(string container, Action<string, T> cb) where T : Object
        {
            string path = Utils.LocalPath(container);
            string accountId = LocalServer.LoggedInId;
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                if (accountId != null)
                {
                    LocalServer.WriteContainer(accountId, container, json);
                    Log.Info("Uploaded '" + container + "'.");
                }

                cb(container, Modules.Manager.Deserialize<T>(json));
                return;
            }

            string serverJson = accountId != null ? LocalServer.ReadContainer(accountId, container) : null;
            if (serverJson != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, serverJson);
                Log.Info("Restored '" + container + "' from the server.");
                cb(container, Modules.Manager.Deserialize<T>(serverJson));
                return;
            }

            cb(container, null);
        }

        public static class Utils
        {
            internal static string LocalPath(string container)
            {
                return Path.Combine(Application.persistentDataPath, "You42", "local", container + ".json");
            }

            /// <summary>Answers the local copy, or null when there is none.</summary>
            public static void LoadLocal<T>(string container, Action<string, T> cb) where T : Object
            {
                string path = LocalPath(container);
                cb(container, File.Exists(path) ? Modules.Manager.Deserialize<T>(File.ReadAllText(path)) : null);
            }

            /// <summary>Writes the local copy (null deletes it); answers false on an IO error.</summary>
            public static void SaveLocal<T>(string container, T value, Action<string, bool> cb) where T : Object
            {
                string path = LocalPath(container);
                bool success = true;
                try
                {
                    if (value == null)
                    {
                        File.Delete(path);
                    }
                    else
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    Log.Info("Failed to save '" + container + "': " + e.Message);
                    success = false;
                }

                cb(container, success);
            }

            /// <summary>No metadata is published on this server: every name answers version 0.</summary>
            public static void GetCloudMetadataVersions(List<string> names, Action<List<ContainerModel>> cb)
            {
                List<ContainerModel> versions = new List<ContainerModel>();
                foreach (string name in names)
                {
                    versions.Add(new ContainerModel() { Name = name, Version = 0 });
                }

                cb(versions);
            }

            /// <summary>No metadata is published on this server: answers the locally saved copy, or null.</summary>
            public static void UpdateMetadata<T>(string container, Action<string, T> cb) where T : Object
            {
                LoadLocal<T>(container, cb);
            }
        }
    }
}

namespace You42.Core.Client.Modules
{
    public static class Manager
    {
        /// <summary>Reads JSON (Newtonsoft.Json).</summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
