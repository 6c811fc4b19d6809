/*
 * Runs the startup chain that connects to the game server, signs the player in, loads save data
 * and metadata, chooses the language and then sets Initialized. Init creates a persistent
 * ServerManager whose Start coroutine starts the client Manager. The Manager's init callback
 * begins a series of asynchronous steps, each invoking the next from its completion callback. The
 * order is fixed: login or account creation, player data, levels, eight metadata containers, then
 * languages. Offline, login is skipped, and static flags stop concurrent Init calls. Facebook
 * binding is separate and may log out, clear data, shut the client down and reload the loading
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using You42;
using You42.Core.Client;
using You42.Core.Shared;
using You42.Core.Shared.Models;
using You42.Core.Shared.Models.Client;
using You42.Logging;

public class ServerManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, which runs inside AddComponent, so Init has the instance right after creating
    /// the object.
    /// </summary>
    public static ServerManager instance = null;
    public static bool Initialized;
    /// <summary>
    /// True from Init until OnInit_Complete; a second Init call in between returns immediately.
    /// </summary>
    static bool initializing;

    public static void Init()
    {
        if (initializing || ServerManager.Initialized)
        {
            return;
        }

        initializing = true;
        if (ServerManager.instance == null)
        {
            GameObject obj = new GameObject("ServerManager");
            ServerManager.instance = obj.AddComponent<ServerManager>();
        }
        else
        {
            // Reusing an existing instance restarts Start by hand, since Unity calls Start only
            // once per component.
            ServerManager.instance.StartCoroutine(ServerManager.instance.Start());
        }
    }

    /// <summary>
    /// Stored statically so the asynchronous bind and logout callbacks can report the outcome; a
    /// new bind replaces any earlier handler.
    /// </summary>
    static System.Action<bool> facebookBindingHandler;
    /// <summary>
    /// The saved login read at startup; OnInit_SaveLoginInfo reuses it to keep its credentials when
    /// the method is unchanged.
    /// </summary>
    LoginInfo loginInfo;
    public static void BindFacebook(System.Action<bool> completionHandler)
    {
        ServerManager.facebookBindingHandler = completionHandler;
        // Binding goes through the instance, so Init must have created it first.
        Accounts.Bind(AuthenticationMethods.FACEBOOK_ID, instance.FB_OnLoginBound);
    }

    void Awake()
    {
        // Keeps the object and its Start coroutine alive across scene loads.
        GameObject.DontDestroyOnLoad(this.gameObject);
        ServerManager.instance = this;
    }

    /// <summary>
    /// Waits for the client Manager to initialize, then waits until it shuts down, and clears
    /// Initialized so that a later Init can run the chain again.
    /// </summary>
    IEnumerator Start()
    {
        if (!Manager.Initialized)
        {
            // OnInit runs the login chain; OnUpdateRequired shows a modal whose button opens a web
            // page.
            Manager.Init(OnInit, OnUpdateRequired);
        }

        while (!Manager.Initialized)
        {
            yield return null;
        }

        while (Manager.Initialized)
        {
            yield return null;
        }

        ServerManager.Initialized = false;
    }

    void OnUpdateRequired()
    {
        Modal_NeedsUpdate.Show(() => {
            Application.OpenURL("https://www.studio-site.example");
        });
    }

    void OnInit()
    {
        Debug.LogFormat("Server Manager Initialized! Online [{0}]", Manager.Online);

        // Offline, the login steps are skipped and the chain starts at player data.
        if (Manager.Online)
        {
            this.OnInit_LoadLoginInfo();
        }
        else
        {
            this.OnInit_Load_Player_Data();
        }
    }

    #region Init

    void OnInit_LoadLoginInfo()
    {
        Data.Utils.LoadLocal<LoginInfo>("login", (string container, LoginInfo info) => {
            this.loginInfo = info;
            // A null result means no login was saved, so a new account is created instead.
            if (info == null)
            {
                Debug.Log("No default Login info exists.");
                this.OnInit_CreateAccount();
                return;
            }

            // Email logins replay the stored email and password, and validation logins replay the
            // stored token; any other method is passed to Login on its own.
            if (info.Method == (int)AuthenticationMethods.EMAIL_ID)
            {
                Accounts.Login(info.Email, info.Password, this.OnInit_LoginResponse);
            }
            else if (info.Method == (int)AuthenticationMethods.VALIDATION)
            {
                Accounts.Login(info.Token, this.OnInit_LoginResponse);
            }
            else
            {
                Accounts.Login((AuthenticationMethods)info.Method, this.OnInit_LoginResponse);
            }
        });
    }

    void OnInit_LoginResponse(Accounts.AuthenticationResponseModel response)
    {
        Debug.LogFormat("Login Response returned with status [{0}]", response.Status);

        if (response.Status == Manager.ResponseTypes.SUCCESS)
        {
            this.OnInit_SaveLoginInfo(response.Method);
            this.OnInit_Load_Player_Data();
        }
        else
        {
            // Any failed login falls back to creating a new default account.
            this.OnInit_CreateAccount();
        }
    }

    void OnInit_CreateAccount()
    {
        // If creation fails because the user exists, a default login is tried; other failures
        // still go on to player data, so startup continues.
        Accounts.Create(AuthenticationMethods.DEFAULT, (Accounts.AuthenticationResponseModel response) => {
            Debug.LogFormat("Account Creation Response returned with status [{0}]", response.Status);

            if (response.Status == Manager.ResponseTypes.SUCCESS)
            {
                this.OnInit_SaveLoginInfo(response.Method);
                this.OnInit_Load_Player_Data();
            }
            else if (response.Status == Manager.ResponseTypes.FAILED_USER_EXISTS)
            {
                this.OnInit_DefaultLogin();
            }
            else
            {
                this.OnInit_Load_Player_Data();
            }
        });
    }

    void OnInit_DefaultLogin()
    {
        Accounts.Login(AuthenticationMethods.DEFAULT, (Accounts.AuthenticationResponseModel response) => {
            Debug.LogFormat("Default (Device) Login Response returned with status [{0}]", response.Status);

            if (response.Status == Manager.ResponseTypes.SUCCESS)
            {
                this.OnInit_SaveLoginInfo(response.Method);
            }

            // Player data loads whether or not this default login succeeded.
            this.OnInit_Load_Player_Data();
        });
    }

    void OnInit_SaveLoginInfo(AuthenticationMethods method)
    {
        string container = "login";
        // The same method keeps the email, password or token that it signed in with.
        LoginInfo info = (this.loginInfo != null && this.loginInfo.Method == (int)method) ? this.loginInfo : new LoginInfo();
        // Method is overwritten with the one that succeeded; e.g. a saved email login that falls
        // back to DEFAULT stores a fresh LoginInfo with no email.
        info.Method = (int)method;
        // Save failures are only logged, and callers continue without waiting on this result.
        Data.Utils.SaveLocal<LoginInfo>(container, info, (string defaultContainer, bool success) => {
            if (success)
            {
                Debug.Log("Login Info successfully stored!");
            }
            else
            {
                Debug.Log("Login Info failed to write.");
            }
        });
    }

    void OnInit_Load_Player_Data()
    {
        // When no data exists, defaults are generated and saved locally before the levels step
        // runs.
        Data.Update<PlayerData>("data", (string container, PlayerData data) => {
            if (data == null)
            {
                Debug.LogFormat("Creating default data");
                Player.GenerateData();
                Data.Utils.SaveLocal<PlayerData>("data", Player.Data, (string defaultContainer, bool success) => {
                    Debug.LogFormat("Default Save [{0}]", success ? "Success" : "Failed");
                    this.OnInit_Load_Player_Levels();
                });
            }
            else
            {
                Player.SetData(data);
                this.OnInit_Load_Player_Levels();
            }
        });
    }

    void OnInit_Load_Player_Levels()
    {
        Data.Update<LevelDataContainer>("levels", (string container, LevelDataContainer data) => {
            // Missing level data falls back to GenerateData instead of SetLevels.
            if (data == null)
            {
                Player.GenerateData();
            }
            else
            {
                Player.SetLevels(data);
            }

            this.OnInit_LoadMetadata();
        });
    }

    void OnInit_LoadMetadata()
    {
        List<string> containers = new List<string>();
        containers.Add("costumes");
        containers.Add("previews");
        containers.Add("challenges");
        containers.Add("chapters");
        containers.Add("levels_a");
        containers.Add("levels_b");
        containers.Add("levels_c");
        containers.Add("levels_d");
        // The containers load one after another through nested callbacks in a fixed order, ending
        // with languages.
        Data.Utils.GetCloudMetadataVersions(containers, (List<ContainerModel> versions) => {
            // Initialize our dictionaries
            // Done here in case we fail to get the metadata
            CritterEscape.Costumes = new Dictionary<int, CostumeMetadata>();
            CritterEscape.Previews = new Dictionary<int, PreviewMetadata>();
            CritterEscape.Challenges = new Dictionary<int, ChallengeMetadata>();
            CritterEscape.Chapters = new Dictionary<int, ChapterMetadata>();
            CritterEscape.Levels = new Dictionary<int, LevelMetadata>();

            // Costumes
            this.LoadMetadata<CostumeMetadataContainer>("costumes", (CostumeMetadataContainer costumes)=> {
                foreach (CostumeMetadata data in costumes.Costumes)
                {
                    // Dictionary.Add throws on a repeated Id here, whereas levels go through
                    // AddLevel, which skips duplicates.
                    CritterEscape.Costumes.Add(data.Id, data);
                }

                // Previews
                this.LoadMetadata<PreviewMetadataContainer>("previews", (PreviewMetadataContainer previews)=> {
                    foreach (PreviewMetadata data in previews.Previews)
                    {
                        CritterEscape.Previews.Add(data.Id, data);
                    }

                    // Challenges
                    this.LoadMetadata<ChallengeMetadataContainer>("challenges", (ChallengeMetadataContainer challenges)=> {
                        foreach (ChallengeMetadata data in challenges.Challenges)
                        {
                            CritterEscape.Challenges.Add(data.Id, data);
                        }

                        // Chapters
                        this.LoadMetadata<ChapterMetadataContainer>("chapters", (ChapterMetadataContainer chapters)=> {
                            foreach (ChapterMetadata data in chapters.Chapters)
                            {
                                CritterEscape.Chapters.Add(data.Id, data);
                            }

                            // Levels
                            this.LoadMetadata<LevelMetadataContainer>("levels_a", (LevelMetadataContainer levelsA)=> {
                                foreach (LevelMetadata data in levelsA.Levels)
                                {
                                    this.AddLevel(data);
                                }

                                this.LoadMetadata<LevelMetadataContainer>("levels_b", (LevelMetadataContainer levelsB)=> {
                                    foreach (LevelMetadata data in levelsB.Levels)
                                    {
                                        this.AddLevel(data);
                                    }
                                    
                                    this.LoadMetadata<LevelMetadataContainer>("levels_c", (LevelMetadataContainer levelsC)=> {
                                        foreach (LevelMetadata data in levelsC.Levels)
                                        {
                                            this.AddLevel(data);
                                        }
                                        
                                        this.LoadMetadata<LevelMetadataContainer>("levels_d", (LevelMetadataContainer levelsD)=> {
                                            foreach (LevelMetadata data in levelsD.Levels)
                                            {
                                                this.AddLevel(data);
                                            }
                                            
                                            this.OnInit_LoadLanguages();
                                        });
                                    });
                                });
                            });
                        });
                    });
                });
            });
        });
    }

    /// <summary>
    /// Uses the server copy when one is returned. Otherwise it falls back to a TextAsset at
    /// Resources/Data/&lt;container&gt; and saves it locally before handing it on. If that asset is
    /// also missing, it uses an empty new T.
    /// </summary>
    void LoadMetadata<T>(string name, System.Action<T> responseHandler) where T:You42.Core.Client.Object, new()
    {
        Data.Utils.UpdateMetadata<T>(name, (string container, T data) => {
            if (data == null)
            {
                TextAsset textAsset = (TextAsset)Resources.Load(string.Format("Data/{0}", container), typeof(TextAsset));
                if (textAsset == null)
                {
                    responseHandler.Invoke(new T());
                }
                else
                {
                    T defaultData = You42.Core.Client.Modules.Manager.Deserialize<T>(textAsset.text);
                    // The handler waits for the local save but ignores whether it succeeded.
                    Data.Utils.SaveLocal<T>(container, defaultData, (string localContainer, bool success) => {
                        responseHandler.Invoke(defaultData);
                    });
                }
            }
            else
            {
                responseHandler.Invoke(data);
            }
        });
    }

    void OnInit_LoadLanguages()
    {
        // The saved lang preference, English by default, picks the language, and the id the server
        // returns is written back to lang.
        Localization.GetLanguageInfo((Languages)PlayerPrefs.GetInt("lang", (int)Languages.ENGLISH), (LanguageModel info) => {
            if (info != null)
            {
                Localization.SetLanguage((Languages)info.Id, (bool success) => {
                    Debug.LogFormat("Setting Language to [{0}] {1}!", info.Name, success ? "Succeeded" : "Failed");
                    PlayerPrefs.SetInt("lang", info.Id);
                    this.OnInit_Complete();
                });
            }
            else
            {
                // Initialization still completes without a language set.
                Debug.LogErrorFormat("Failed to retrieve language info. Defaulting language settings.");
                this.OnInit_Complete();
            }
        }, true);
    }

    /// <summary>
    /// Clears initializing and sets Initialized, ending the chain; Start then waits for the Manager
    /// to shut down.
    /// </summary>
    void OnInit_Complete()
    {
        ServerManager.initializing = false;
        ServerManager.Initialized = true;
    }

    private void AddLevel(LevelMetadata level)
    {
        // A duplicate LevelId keeps the first level loaded and logs the rejected one; e.g. a level
        // in levels_b reusing an id from levels_a is dropped.
        if (CritterEscape.Levels.ContainsKey(level.LevelId))
        {
            Debug.LogFormat("Failed to add duplicate id [{0}] with chapter [{1}] and index [{2}]", level.LevelId, level.ChapterId, level.Index);
        }
        else
        {
            CritterEscape.Levels.Add(level.LevelId, level);
        }
    }

    #endregion // Init

    #region Facebook

    void FB_OnLoginBound(Accounts.AuthenticationResponseModel response)
    {
        switch (response.Status)
        {
            // Switches to the existing binding: logout leads to saving Facebook as the login
            // method for the next startup.
            case Manager.ResponseTypes.FAILED_BINDING_EXISTS:
                Accounts.Logout(this.FB_OnLogout);
            break;
            case Manager.ResponseTypes.SUCCESS:
                if (ServerManager.facebookBindingHandler != null)
                {
                    // On the binding-exists path the handler is only called if logout fails; a
                    // successful logout ends in a scene load instead.
                    ServerManager.facebookBindingHandler.Invoke(true);
                }
            break;
            default:
                if (ServerManager.facebookBindingHandler != null)
                {
                    ServerManager.facebookBindingHandler.Invoke(false);
                }
            break;
        }
    }

    void FB_OnLogout(Manager.ResponseTypes response)
    {
        if (response != Manager.ResponseTypes.SUCCESS)
        {
            if (ServerManager.facebookBindingHandler != null)
            {
                ServerManager.facebookBindingHandler.Invoke(false);
            }
            return;
        }

        // Clear local player data
        Player.SetData(null);

        // Only the method is stored, so the next startup passes it straight to Accounts.Login.
        Data.Utils.SaveLocal<LoginInfo>("login", new LoginInfo() { Method = (int)AuthenticationMethods.FACEBOOK_ID }, this.FB_OnLoginInfoSaved);
    }

    void FB_OnLoginInfoSaved(string container, bool success)
    {
        // Runs whether or not the save succeeded; shutting the Manager down also ends the wait in
        // Start, which clears Initialized.
        Manager.Shutdown(this.FB_OnYou42Shutdown);
    }

    void FB_OnYou42Shutdown()
    {
        SceneManager.LoadScene("UI_Loading");
    }

    #endregion
}
