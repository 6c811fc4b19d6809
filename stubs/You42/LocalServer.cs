// Stand-in for the You42 backend SDK (and its server): the local in-process server, its settings and store. Not the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using You42.Core.Shared.Models.Client;

namespace You42
{
    /// <summary>Settings of the local in-process server, and its account and container store (JSON files).</summary>
    public static class LocalServer
    {
        static string folder;

        /// <summary>Where the server keeps its JSON files (default: persistentDataPath/You42/server).</summary>
        public static string Folder
        {
            get { return folder ?? Path.Combine(Application.persistentDataPath, "You42", "server"); }
            set { folder = value; }
        }

        /// <summary>The identity the Facebook sign-in answers with; null makes that sign-in fail.</summary>
        public static string FacebookId { get; set; }

        /// <summary>The lowest client version the server accepts; null = any.</summary>
        public static string RequiredClientVersion { get; set; }

        /// <summary>Id of the logged-in account, or null.</summary>
        internal static string LoggedInId { get; set; }

        internal static bool UpdateRequired()
        {
            return RequiredClientVersion != null && new Version(RequiredClientVersion) > new Version(Application.version);
        }

        /// <summary>This device's identity, created once.</summary>
        internal static string DeviceId()
        {
            string path = Path.Combine(Application.persistentDataPath, "You42", "device_id");
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            }

            return File.ReadAllText(path).Trim();
        }

        internal static List<Account> LoadAccounts()
        {
            string path = Path.Combine(Folder, "accounts.json");
            if (!File.Exists(path))
            {
                return new List<Account>();
            }

            return JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(path)) ?? new List<Account>();
        }

        internal static void SaveAccounts(List<Account> accounts)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "accounts.json"), JsonConvert.SerializeObject(accounts, Formatting.Indented));
        }

        static string ContainerPath(string accountId, string name)
        {
            return Path.Combine(Folder, "containers", accountId, name + ".json");
        }

        /// <summary>The account's copy of a container as JSON, or null.</summary>
        internal static string ReadContainer(string accountId, string name)
        {
            string path = ContainerPath(accountId, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        internal static void WriteContainer(string accountId, string name, string json)
        {
            string path = ContainerPath(accountId, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }
    }
}

namespace You42.Core.Shared.Models.Client
{
    /// <summary>An account as the server keeps it.</summary>
    internal class Account
    {
        public string Id;
        public string DeviceId;
        public string Email;
        public string Password;
        public string Token;
        public string FacebookId;
    }
}
