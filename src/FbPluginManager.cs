/*
 * Wraps the Facebook SDK behind a string command interface. Callers pass a command name and string
 * arguments to Call, which sends them to a private operation. Most operations end by passing a
 * semicolon-separated reply to Callback, which splits it into ReturnParams and resumes this state
 * if it is running. Operations that need a session call Login with a handler whose success action
 * re-runs the same operation, so the second run finds a session and does the work. Only "init" is
 * accepted until FB.Init reports completion through OnInitComplete, and failures come back as
 * replies whose first field is "general".
 */
using System.Collections.Generic;
using App.Core;
using Magic.Game.Common.User;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

/// <summary>
/// Runs as a State so that Callback can resume it when a reply arrives, and serves as an
/// Achievements3.IPluginHost.
/// </summary>
public class FbPluginManager : State, Achievements3.IPluginHost
{
    /// <summary>
    /// Set by ForceLogin when it had to log out first; UpdateOrdered checks it on each update and
    /// starts the login once the SDK reports no session.
    /// </summary>
    private bool waitingForLogout;
    /// <summary>
    /// Only OnInitComplete sets this, and Call rejects every command except "init" while it is
    /// false.
    /// </summary>
    private bool initialized;
    private string appId;
    /// <summary>
    /// Reply built up across pages of the app-friends query. GetAppFriendsCallback stores it before
    /// asking for the next page, then takes it back and clears it when that page arrives.
    /// </summary>
    private string pendingAppFriends;
    /// <summary>
    /// Name-to-case table for ForgeCall, built on first use and shared by all instances.
    /// </summary>
    private static Dictionary<string, int> forgeCallIndices;
    /// <summary>
    /// Name-to-case table for Call, built on first use and shared by all instances; its numbers
    /// must match the switch cases in Call.
    /// </summary>
    private static Dictionary<string, int> callIndices;
    /// <summary>
    /// Fields of the last reply, split on ';'. The first field names the operation, or is "general"
    /// for failures. For example, "getAppFriends;1;2" gives ["getAppFriends","1","2"].
    /// </summary>
    public string[] ReturnParams;
    /// <summary>
    /// Image posted by the next "postScreenShot" command. The caller sets it beforehand, and it is
    /// cleared once the upload request is sent.
    /// </summary>
    public ScreenShotImage ScreenShotData;

    public bool Initialized
    {
        get
        {
            return this.initialized;
        }
        private set
        {
            this.initialized = value;
        }
    }

    /// <summary>
    /// Sends eventName with a value of 0 and no parameters; before initialization it only writes a
    /// log line.
    /// </summary>
    public void TrackEvent(string eventName)
    {
        if (!this.Initialized)
        {
            Global.LogCategoryMessage(LogCat.TRACKING, "FB-Tracking, FB not initialized");
        }
        else
        {
            Global.LogCategoryMessage(LogCat.TRACKING, "FB tracked event: " + eventName);
            Dictionary<string, object> empty = new Dictionary<string, object>();
            FB.AppEventLogger.LogEvent(eventName, new float?(0f), empty);
        }
    }

    public void TrackPurchase()
    {
        this.TrackEvent("Purchased");
    }

    public void TrackEventOnce(string eventName)
    {
        string key = "FB-" + eventName;
        // The config is saved before the event is sent whenever Config.TrackEventOnce accepts the
        // key, which is the event name with an "FB-" prefix.
        if (State.Get<UserConfigManager>().Config.TrackEventOnce(key))
        {
            State.Get<UserConfigManager>().Save();
            this.TrackEvent(eventName);
        }
    }

    /// <summary>
    /// Routes through TrackEventOnce under the key "FB-FirstDeposit".
    /// </summary>
    public void TrackFirstDeposit(int unitPrice = 0)
    {
        this.TrackEventOnce("FirstDeposit");
    }

    /// <summary>
    /// Checks initialization itself. Without this check, TrackEventOnce could save the
    /// "FB-ActivatedApp" key while TrackEvent, still uninitialized, drops the event.
    /// </summary>
    public void TrackInstall()
    {
        if (!this.Initialized)
        {
            Global.LogCategoryMessage(LogCat.TRACKING, "FB-Tracking, FB not initialized");
        }
        else
        {
            this.TrackEventOnce("ActivatedApp");
        }
    }

    /// <summary>
    /// Most commands answer later through Callback. "init" answers by broadcasting
    /// InitCompletedMessage instead. A null or unknown name, or "init" without an app id, produces
    /// no reply at all.
    /// </summary>
    public void Call(string methodName, params string[] args)
    {
        // A rejected command still answers, with "general;error" through Error, so a waiting
        // caller is resumed.
        if ((methodName != "init") && !this.Initialized)
        {
            this.Error("FbPluginManager not initialized.");
            return;
        }
        // Cleared before dispatch so that HasReturnParams stays false until this command's own
        // reply arrives, and an earlier reply is not mistaken for it.
        this.ReturnParams = null;
        Global.LogCategoryMessage(LogCat.FACEBOOK, "FBPluginManager Call: " + methodName);
        if (methodName != null)
        {
            int num;
            if (callIndices == null)
            {
                Dictionary<string, int> dictionary = new Dictionary<string, int>(10) {
                    {
                        "init",
                        0
                    },
                    {
                        "login",
                        1
                    },
                    {
                        "logout",
                        2
                    },
                    {
                        "getUserInfo",
                        3
                    },
                    {
                        "getFriends",
                        4
                    },
                    {
                        "getAppFriends",
                        5
                    },
                    {
                        "post",
                        6
                    },
                    {
                        "recommendApp",
                        7
                    },
                    {
                        "inviteFriends",
                        8
                    },
                    {
                        "postScreenShot",
                        9
                    }
                };
                callIndices = dictionary;
            }
            if (callIndices.TryGetValue(methodName, out num))
            {
                switch (num)
                {
                    case 0:
                        // "init" needs a non-empty app id in args[0]; with a missing or empty id
                        // nothing happens.
                        if ((args.Length > 0) && !string.IsNullOrEmpty(args[0]))
                        {
                            this.appId = args[0];
                            Global.LogCategoryMessage(LogCat.FACEBOOK, "Trying to initialize FB Plugin with app id: " + this.appId);
                            // OnInitComplete runs when the SDK finishes. Until then Initialized
                            // stays false, so any command other than "init" sent in between is
                            // rejected.
                            FB.Init(new InitDelegate(this.OnInitComplete), this.appId, true, true, true, false, true, null, null);
                        }
                        break;

                    case 1:
                        this.ForceLogin();
                        break;

                    case 2:
                        this.Logout();
                        break;

                    case 3:
                        this.GetUserInfo();
                        break;

                    case 4:
                        this.GetFriends();
                        break;

                    case 5:
                        this.GetAppFriends();
                        break;

                    case 6:
                        this.SendPost(args);
                        break;

                    case 7:
                        this.SendRecommandApp(args);
                        break;

                    case 8:
                        this.InviteFriends(args);
                        break;

                    case 9:
                        this.PostScreenShot(args);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// A null or empty message leaves ReturnParams as it is, which is null right after Call. The
    /// state is resumed only while it is running; a reply that arrives otherwise is kept for
    /// HasReturnParams but wakes nothing.
    /// </summary>
    protected virtual void Callback(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            this.ReturnParams = message.Split(new char[] { ';' });
        }
        if (base.IsRunning())
        {
            this.Resume();
        }
    }

    /// <summary>
    /// If a session exists, FB.Logout is issued and the login is put off until UpdateOrdered sees
    /// IsLoggedIn turn false, so the new login starts from a logged-out SDK. While waitingForLogout
    /// is already true, no further login is started here.
    /// </summary>
    public void ForceLogin()
    {
        if (FB.IsLoggedIn)
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "ForceLogin(): user has been logged in, logging out");
            FB.Logout();
            this.waitingForLogout = true;
        }
        if (!this.waitingForLogout)
        {
            this.Login(null);
        }
    }

    /// <summary>The one Facebook manager, initialised at boot: a state that opens it runs the same instance.</summary>
    public override void ReEnter(ref bool result)
    {
        result = true;
    }

    /// <summary>
    /// Clearing the flag before calling Login keeps a later update from starting a second login.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (this.waitingForLogout && !FB.IsLoggedIn)
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "fb has finally logged out, now we can log in");
            this.waitingForLogout = false;
            this.Login(null);
        }
    }

    /// <summary>
    /// For a known command name, sets callback to a fixed reply in the same semicolon format that
    /// Callback parses. For example, "post" gives "post", and "getAppFriends" gives the command
    /// name followed by three ids. A null or unknown name leaves callback empty, and the return
    /// value is null in every case.
    /// </summary>
    protected string ForgeCall(string methodName, out string callback, params string[] args)
    {
        callback = string.Empty;
        if (methodName != null)
        {
            int num;
            if (forgeCallIndices == null)
            {
                Dictionary<string, int> dictionary = new Dictionary<string, int>(8) {
                    {
                        "getUserInfo",
                        0
                    },
                    {
                        "getFriends",
                        1
                    },
                    {
                        "getAppFriends",
                        2
                    },
                    {
                        "post",
                        3
                    },
                    {
                        "recommendApp",
                        4
                    },
                    {
                        "inviteFriends",
                        5
                    },
                    {
                        "logout",
                        6
                    },
                    {
                        "login",
                        7
                    }
                };
                forgeCallIndices = dictionary;
            }
            if (forgeCallIndices.TryGetValue(methodName, out num))
            {
                switch (num)
                {
                    case 0:
                        callback = "getUserInfo;100000000000001;Test User1;test.user@mail.example";
                        break;

                    case 1:
                        callback = "getFriends;100000000000001;Test User1;100000000000002;Test User2;100000000000003;Test User3;100000000000010;Test01;100000000000011;Test02;100000000000012;Test03;100000000000013;Test04;100000000000014;Test05;100000000000015;Test06;100000000000016;Test07;100000000000017;Test08;100000000000018;Test09;100000000000019;Test10";
                        break;

                    case 2:
                        callback = "getAppFriends;100000000000001;100000000000002;100000000000003";
                        break;

                    case 3:
                        callback = "post";
                        break;

                    case 4:
                        callback = "recommendApp";
                        break;

                    case 5:
                        callback = "inviteFriends";
                        break;

                    case 6:
                        callback = "logout";
                        break;

                    case 7:
                        callback = "login";
                        break;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Split always yields at least one element, so this is true after any reply with a non-empty
    /// message.
    /// </summary>
    public bool HasReturnParams()
    {
        return ((this.ReturnParams != null) && (this.ReturnParams.Length > 0));
    }

    /// <summary>
    /// Returns false and does nothing when a session already exists; callers treat false as "do the
    /// work now". Otherwise it starts the SDK login for email and user_friends and returns true.
    /// Unset handler actions default to LoginCallback (reply "login") and Error (reply
    /// "general;error").
    /// </summary>
    protected bool Login(LoginHandler handler = null)
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "try to login to Fb");
        if (FB.IsLoggedIn)
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "returning from login because user is still logged in");
            return false;
        }
        if (handler == null)
        {
            handler = new LoginHandler();
        }
        if (handler.SuccessHandler == null)
        {
            handler.SuccessHandler = new System.Action(this.LoginCallback);
        }
        if (handler.ErrorHandler == null)
        {
            handler.ErrorHandler = new LoginHandler.OnError(this.Error);
        }
        Global.LogCategoryMessage(LogCat.FACEBOOK, "fb login");
        FB.Login("email,user_friends", new FacebookDelegate(handler.HandleLoginResult));
        return true;
    }

    /// <summary>
    /// Replies "logout" whether or not a session existed.
    /// </summary>
    protected void Logout()
    {
        if (FB.IsLoggedIn)
        {
            FB.Logout();
        }
        this.Callback("logout");
    }

    /// <summary>
    /// args[0] is a JSON object whose "message" string becomes the photo caption. Without args or
    /// without ScreenShotData, it replies "general;facebook-error" at once.
    /// </summary>
    public void PostScreenShot(string[] args)
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "PostScreenShot");
        if ((args == null) || (args.Length <= 0) || (this.ScreenShotData == null))
        {
            this.Callback("general;facebook-error");
        }
        else
        {
            LoginHandler handler = new LoginHandler {
                SuccessHandler = new System.Action(() => this.PostScreenShot(args))
            };
            // When login was needed, the success action calls this method again, which rechecks
            // args and ScreenShotData at entry before uploading.
            if (!this.Login(handler) && (this.ScreenShotData != null))
            {
                Global.LogCategoryMessage(LogCat.FACEBOOK, "posting screenshot: " + args[0]);
                Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(args[0]);
                WWWForm formData = new WWWForm();
                formData.AddBinaryData("image", this.ScreenShotData.ImageData, this.ScreenShotData.ImageFileName, null);
                formData.AddField("message", (string) dictionary["message"]);
                FB.API("me/photos", HttpMethod.POST, new FacebookDelegate(this.CallbackPostWithScreenShot), formData);
                // Cleared after the request is queued, so the image is uploaded once; a later call
                // must set new data.
                this.ScreenShotData = null;
            }
        }
    }

    /// <summary>
    /// Expects ReturnParams to be set, and writes its fields separated by spaces in one log line.
    /// </summary>
    public void PrintParams()
    {
        string str = string.Empty;
        foreach (string str2 in this.ReturnParams)
        {
            str = str + str2 + " ";
        }
        Global.LogCategoryMessage(LogCat.FACEBOOK, "return params: " + str);
    }

    /// <summary>
    /// Returns true when the result has already been answered: a "cancelled" key in the JSON text
    /// gives "general;cancel", and a non-null Error gives "general;error". False means the caller
    /// must build its own reply. The cancel check comes first, so a cancelled result that also
    /// carries an error reports a cancel.
    /// </summary>
    private bool CallbackCheckError(FBResult result)
    {
        Global.LogCategoryMessage(LogCat.PLUGINS, "FB result text: " + result.Text);
        Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(result.Text);
        if ((dictionary != null) && dictionary.ContainsKey("cancelled"))
        {
            this.Callback("general;cancel");
            return true;
        }
        if (result.Error != null)
        {
            this.Error(result.Error);
            return true;
        }
        return false;
    }

    private void CallbackInviteFriends(FBResult result)
    {
        if (!this.CallbackCheckError(result))
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "invite friends returned: " + result.Text);
            Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(result.Text);
            // Success needs a non-empty JSON object with a "request" key and no "error" key;
            // anything else is reported to the caller as a cancel.
            if (((dictionary == null) || (dictionary.Count <= 0)) || (!dictionary.ContainsKey("request") || dictionary.ContainsKey("error")))
            {
                this.Callback("general;cancel");
            }
            else
            {
                this.Callback("inviteFriends");
            }
        }
    }

    private void CallbackPost(FBResult result)
    {
        if (!this.CallbackCheckError(result))
        {
            Global.LogCategoryInfo(LogCat.FACEBOOK, "post worked", null);
            this.Callback("post");
        }
    }

    private void CallbackPostWithScreenShot(FBResult result)
    {
        if (!this.CallbackCheckError(result))
        {
            Global.LogCategoryInfo(LogCat.FACEBOOK, "screenshot worked", null);
            this.Callback("postScreenShot");
        }
    }

    private void CallbackRecommandApp(FBResult result)
    {
        if (!this.CallbackCheckError(result))
        {
            Global.LogCategoryInfo(LogCat.FACEBOOK, "recommendApp worked", null);
            this.Callback("recommendApp");
        }
    }

    /// <summary>
    /// Logs the error and replies "general;error". Login also uses it as the default error action.
    /// </summary>
    private void Error(string error)
    {
        Global.LogCategoryError(LogCat.FACEBOOK, "Error: " + error, null);
        this.Callback("general;error");
    }

    /// <summary>
    /// Asks for friends with their installed flag. On a first call without a session, login success
    /// runs this method again.
    /// </summary>
    private void GetAppFriends()
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "GetAppFriends");
        LoginHandler handler = new LoginHandler {
            SuccessHandler = new System.Action(this.GetAppFriends)
        };
        if (!this.Login(handler))
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "FB.API me/friends?fields=installed");
            FB.API("me/friends?fields=installed,id", HttpMethod.GET, new FacebookDelegate(this.GetAppFriendsCallback), (Dictionary<string, string>) null);
        }
    }

    private void GetAppFriendsCallback(FBResult result)
    {
        if (!this.CallbackCheckError(result))
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "callback app friends: " + result.Text);
            string str = this.pendingAppFriends;
            this.pendingAppFriends = null;
            if (string.IsNullOrEmpty(str))
            {
                str = "getAppFriends";
            }
            Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(result.Text);
            // Only entries that have both keys and whose installed flag is true add ";id". For
            // example, {id 1, installed true} and {id 2, installed false} turn "getAppFriends"
            // into "getAppFriends;1".
            if (dictionary.ContainsKey("data"))
            {
                List<object> list = (List<object>) dictionary["data"];
                foreach (object obj2 in list)
                {
                    Dictionary<string, object> dictionary2 = (Dictionary<string, object>) obj2;
                    if (((dictionary2 != null) && dictionary2.ContainsKey("installed")) && dictionary2.ContainsKey("id"))
                    {
                        bool flag = (bool) dictionary2["installed"];
                        if (flag)
                        {
                            str = str + ";";
                            str = str + ((string) dictionary2["id"]);
                        }
                    }
                }
            }
            // When the response names a next page, its URL is made relative to the Graph API host,
            // the partial reply is parked in pendingAppFriends, and this callback is requested
            // again. The reply is sent only after the last page.
            if (dictionary.ContainsKey("paging"))
            {
                Dictionary<string, object> dictionary3 = (Dictionary<string, object>) dictionary["paging"];
                if (dictionary3.ContainsKey("next"))
                {
                    string message = (string) dictionary3["next"];
                    string str3 = "https://graph.facebook.com/";
                    if (message.StartsWith(str3))
                    {
                        message = message.Substring(str3.Length);
                    }
                    this.pendingAppFriends = str;
                    FB.API(message, HttpMethod.GET, new FacebookDelegate(this.GetAppFriendsCallback), (Dictionary<string, string>) null);
                    return;
                }
            }
            this.Callback(str);
        }
    }

    private void GetFriends()
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "GetFriends");
        LoginHandler handler = new LoginHandler {
            SuccessHandler = new System.Action(this.GetFriends)
        };
        if (!this.Login(handler))
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "FB.API me");
            FB.API("me/friends", HttpMethod.GET, new FacebookDelegate(this.GetFriendsCallback), (Dictionary<string, string>) null);
        }
    }

    private void GetFriendsCallback(FBResult result)
    {
        if (!this.CallbackCheckError(result))
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "callback friends: " + result.Text);
            string str = "getFriends";
            Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(result.Text);
            // Each entry adds ";id;name", so after the first field ReturnParams holds id and name
            // pairs, for example "getFriends;1;Ann;2;Bob".
            if (dictionary.ContainsKey("data"))
            {
                List<object> list = (List<object>) dictionary["data"];
                foreach (Dictionary<string, object> dictionary2 in list)
                {
                    str = str + ";";
                    str = str + ((string) dictionary2["id"]);
                    str = str + ";";
                    str = str + ((string) dictionary2["name"]);
                }
            }
            this.Callback(str);
        }
    }

    private void GetUserInfo()
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "GetUserInfo");
        LoginHandler handler = new LoginHandler {
            SuccessHandler = new System.Action(this.GetUserInfo)
        };
        if (!this.Login(handler))
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "FB.API me");
            FB.API("me", HttpMethod.GET, new FacebookDelegate(this.GetUserInfoCallback), (Dictionary<string, string>) null);
        }
    }

    private void GetUserInfoCallback(FBResult result)
    {
        Global.LogMessage("FB result from GetUser" + result.Text);
        if (!this.CallbackCheckError(result))
        {
            Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(result.Text);
            Global.LogCategoryMessage(LogCat.FACEBOOK, "FB getUserInfoCallback: " + result.Text);
            // The reply is "getUserInfo;id;name;email". When the email is missing, the fourth
            // field is a single space, so ReturnParams still has four fields.
            string message = "getUserInfo;" + ((string) dictionary["id"]) + ";" + ((string) dictionary["name"]);
            if (dictionary.ContainsKey("email"))
            {
                message = message + ";" + ((string) dictionary["email"]);
            }
            else
            {
                message = message + "; ";
                Global.LogError("FbPluginManager: fb didn't respond with a valid email from the userInfo", null);
            }
            this.Callback(message);
        }
    }

    /// <summary>
    /// args[0] is a JSON object giving "message" and "title" for the app request dialog. Missing
    /// args reply "general;facebook-error".
    /// </summary>
    private void InviteFriends(string[] args)
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "InviteFriends");
        if ((args == null) || (args.Length <= 0))
        {
            this.Callback("general;facebook-error");
        }
        else
        {
            LoginHandler handler = new LoginHandler {
                SuccessHandler = new System.Action(() => this.InviteFriends(args))
            };
            if (!this.Login(handler))
            {
                Global.LogCategoryMessage(LogCat.FACEBOOK, "InviteFriends " + args[0]);
                Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(args[0]);
                string message = (string) dictionary["message"];
                string title = (string) dictionary["title"];
                FB.AppRequest(message, null, string.Empty, null, null, string.Empty, title, new FacebookDelegate(this.CallbackInviteFriends));
            }
        }
    }

    private void LoginCallback()
    {
        Global.LogCategoryInfo(LogCat.FACEBOOK, "Login Callback", null);
        this.Callback("login");
    }

    /// <summary>
    /// Initialized is set before TrackInstall because that method skips tracking while it is false.
    /// The broadcast then tells listeners that commands other than "init" are now accepted.
    /// </summary>
    private void OnInitComplete()
    {
        this.Initialized = true;
        Global.LogCategoryInfo(LogCat.FACEBOOK, "FB.Init completed.", null);
        this.TrackInstall();
        ControlNode.Broadcast(new InitCompletedMessage(), true);
    }

    /// <summary>
    /// args[0] is a JSON object that must hold link, name, caption, description and picture
    /// strings. The target id and the other feed fields are sent empty, and the result goes to
    /// CallbackPost.
    /// </summary>
    private void SendPost(string[] args)
    {
        Global.LogCategoryMessage(LogCat.PLUGINS, "SendPost");
        if ((args == null) || (args.Length <= 0))
        {
            this.Callback("general;facebook-error");
        }
        else
        {
            LoginHandler handler = new LoginHandler {
                SuccessHandler = new System.Action(() => this.SendPost(args))
            };
            if (!this.Login(handler))
            {
                Global.LogCategoryMessage(LogCat.PLUGINS, "post " + args[0]);
                Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(args[0]);
                string toId = string.Empty;
                string link = (string) dictionary["link"];
                string linkName = (string) dictionary["name"];
                string linkCaption = (string) dictionary["caption"];
                string linkDescription = (string) dictionary["description"];
                string picture = (string) dictionary["picture"];
                string mediaSource = string.Empty;
                string actionName = string.Empty;
                string actionLink = string.Empty;
                string reference = string.Empty;
                Dictionary<string, string[]> properties = new Dictionary<string, string[]>();
                FB.Feed(toId, link, linkName, linkCaption, linkDescription, picture, mediaSource, actionName, actionLink, reference, properties, new FacebookDelegate(this.CallbackPost));
            }
        }
    }

    /// <summary>
    /// args[0] is a JSON object supplying message, name, link, caption, description, picture and
    /// fbid. The form is posted to the "fbid/feed" Graph path, not to the user's own feed.
    /// </summary>
    private void SendRecommandApp(string[] args)
    {
        Global.LogCategoryMessage(LogCat.FACEBOOK, "SendRecommandApp");
        if ((args == null) || (args.Length <= 0))
        {
            this.Callback("general;facebook-error");
        }
        else
        {
            LoginHandler handler = new LoginHandler {
                SuccessHandler = new System.Action(() => this.SendRecommandApp(args))
            };
            if (!this.Login(handler))
            {
                Global.LogCategoryMessage(LogCat.FACEBOOK, "recommand app " + args[0]);
                Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(args[0]);
                WWWForm formData = new WWWForm();
                formData.AddField("message", (string) dictionary["message"]);
                formData.AddField("name", (string) dictionary["name"]);
                formData.AddField("link", (string) dictionary["link"]);
                formData.AddField("caption", (string) dictionary["caption"]);
                formData.AddField("description", (string) dictionary["description"]);
                formData.AddField("picture", (string) dictionary["picture"]);
                string str = (string) dictionary["fbid"];
                FB.API(str + "/feed", HttpMethod.POST, new FacebookDelegate(this.CallbackRecommandApp), formData);
            }
        }
    }

    /// <summary>
    /// Holds the actions for one login attempt. Callers set SuccessHandler to re-run their
    /// operation, and Login fills in defaults for any action left unset.
    /// </summary>
    protected class LoginHandler
    {
        public System.Action SuccessHandler;
        public LoginHandler.OnError ErrorHandler;

        /// <summary>
        /// An SDK error goes to ErrorHandler. Otherwise the JSON flag "is_logged_in" chooses
        /// between ErrorHandler (when false) and SuccessHandler (when true). Either action is
        /// skipped if it is null.
        /// </summary>
        public void HandleLoginResult(FBResult result)
        {
            Global.LogCategoryMessage(LogCat.FACEBOOK, "Login Callback called, result = " + result.Text);
            Dictionary<string, object> dictionary = (Dictionary<string, object>) Json.Deserialize(result.Text);
            if (result.Error != null)
            {
                Global.LogCategoryMessage(LogCat.FACEBOOK, "Login Callback resulted in an error");
                if (this.ErrorHandler != null)
                {
                    this.ErrorHandler(result.Error);
                }
            }
            else
            {
                bool flag = (bool) dictionary["is_logged_in"];
                if (!flag)
                {
                    Global.LogCategoryMessage(LogCat.FACEBOOK, "Not logged in, maybe user cancelled");
                    if (this.ErrorHandler != null)
                    {
                        this.ErrorHandler(result.Error);
                    }
                }
                else if (this.SuccessHandler != null)
                {
                    Global.LogCategoryMessage(LogCat.FACEBOOK, "Login Callback successful");
                    this.SuccessHandler();
                }
            }
        }

        public delegate void OnError(string error = null);
    }

    /// <summary>
    /// Empty marker broadcast once FB.Init has completed.
    /// </summary>
    public class InitCompletedMessage
    {
    }

    /// <summary>
    /// Bytes and file name sent as the "image" part of the photo upload.
    /// </summary>
    public class ScreenShotImage
    {
        public byte[] ImageData;
        public string ImageFileName;
    }
}
