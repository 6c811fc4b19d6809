// Stand-in for the You42 backend SDK (and its server): accounts (create, login, bind, logout) on the local server. Not the vendor's code.
using System;
using System.Collections.Generic;
using You42.Core.Shared;
using You42.Core.Shared.Models.Client;
using You42.Logging;

namespace You42.Core.Client
{
    /// <summary>Plain base class of every saved container.</summary>
    public class Object
    {
    }

    /// <summary>Signs this device in and out of the local server.</summary>
    public static class Accounts
    {
        public class AuthenticationResponseModel
        {
            public Manager.ResponseTypes Status { get; set; }
            public AuthenticationMethods Method { get; set; }
        }

        /// <summary>Creates the device's account (DEFAULT only) and logs it in.</summary>
        public static void Create(AuthenticationMethods method, Action<AuthenticationResponseModel> cb)
        {
            if (method != AuthenticationMethods.DEFAULT)
            {
                Answer(cb, Manager.ResponseTypes.FAILED, method, null);
                return;
            }

            string deviceId = LocalServer.DeviceId();
            List<Account> accounts = LocalServer.LoadAccounts();
            if (accounts.Exists(a => a.DeviceId == deviceId))
            {
                Answer(cb, Manager.ResponseTypes.FAILED_USER_EXISTS, method, null);
                return;
            }

            Account account = new Account();
            account.Id = Guid.NewGuid().ToString("N");
            account.DeviceId = deviceId;
            account.Token = Guid.NewGuid().ToString("N");
            accounts.Add(account);
            LocalServer.SaveAccounts(accounts);
            Log.Info("Created account " + account.Id + " for device " + deviceId + ".");
            Answer(cb, Manager.ResponseTypes.SUCCESS, method, account);
        }

        /// <summary>DEFAULT: the device's account; FACEBOOK_ID: the account bound to LocalServer.FacebookId.</summary>
        public static void Login(AuthenticationMethods method, Action<AuthenticationResponseModel> cb)
        {
            Account account = null;
            if (method == AuthenticationMethods.DEFAULT)
            {
                string deviceId = LocalServer.DeviceId();
                account = LocalServer.LoadAccounts().Find(a => a.DeviceId == deviceId);
            }
            else if (method == AuthenticationMethods.FACEBOOK_ID && LocalServer.FacebookId != null)
            {
                account = LocalServer.LoadAccounts().Find(a => a.FacebookId == LocalServer.FacebookId);
            }

            Answer(cb, account != null ? Manager.ResponseTypes.SUCCESS : Manager.ResponseTypes.FAILED, method, account);
        }

        public static void Login(string email, string password, Action<AuthenticationResponseModel> cb)
        {
            Account account = LocalServer.LoadAccounts().Find(a => a.Email != null && a.Email == email && a.Password == password);
            Answer(cb, account != null ? Manager.ResponseTypes.SUCCESS : Manager.ResponseTypes.FAILED, AuthenticationMethods.EMAIL_ID, account);
        }

        public static void Login(string token, Action<AuthenticationResponseModel> cb)
        {
            Account account = LocalServer.LoadAccounts().Find(a => a.Token != null && a.Token == token);
            Answer(cb, account != null ? Manager.ResponseTypes.SUCCESS : Manager.ResponseTypes.FAILED, AuthenticationMethods.VALIDATION, account);
        }

        /// <summary>Binds LocalServer.FacebookId (FACEBOOK_ID only) to the logged-in account.</summary>
        public static void Bind(AuthenticationMethods method, Action<AuthenticationResponseModel> cb)
        {
            List<Account> accounts = LocalServer.LoadAccounts();
            string facebookId = LocalServer.FacebookId;
            Account current = accounts.Find(a => a.Id == LocalServer.LoggedInId);
            Manager.ResponseTypes status;
            if (method != AuthenticationMethods.FACEBOOK_ID || facebookId == null || current == null)
            {
                status = Manager.ResponseTypes.FAILED;
            }
            else if (accounts.Exists(a => a.FacebookId == facebookId && a != current))
            {
                status = Manager.ResponseTypes.FAILED_BINDING_EXISTS;
            }
            else
            {
                current.FacebookId = facebookId;
                LocalServer.SaveAccounts(accounts);
                status = Manager.ResponseTypes.SUCCESS;
            }

            Log.Info("Bind " + method + ": " + status);
            cb(new AuthenticationResponseModel() { Status = status, Method = method });
        }

        public static void Logout(Action<Manager.ResponseTypes> cb)
        {
            LocalServer.LoggedInId = null;
            Log.Info("Logged out.");
            cb(Manager.ResponseTypes.SUCCESS);
        }

        /// <summary>Logs the account in on success, then answers.</summary>
        static void Answer(Action<AuthenticationResponseModel> cb, Manager.ResponseTypes status, AuthenticationMethods method, Account account)
        {
            if (status == Manager.ResponseTypes.SUCCESS)
            {
                LocalServer.LoggedInId = account.Id;
            }

            Log.Info(method + ": " + status + (account != null ? " (account " + account.Id + ")" : ""));
            cb(new AuthenticationResponseModel() { Status = status, Method = method });
        }
    }
}
