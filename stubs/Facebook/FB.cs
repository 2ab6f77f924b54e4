// Stand-in for the Facebook SDK for Unity (Facebook.Unity 6: FB, FBResult, FacebookDelegate, InitDelegate,
// Facebook.HttpMethod): no network; it answers from its own state, a small social graph (FacebookGraph): the player's
// account, their friends (and which have the game), their feed and the app requests sent. Login succeeds while the
// account accepts it (the player confirms the dialog); the Graph API answers "me", "me/friends", "<id>/feed" and
// "me/photos" and the game's product objects as the real one does, in JSON; a canvas payment is not paid unless the test
// approved it. Callbacks run at once, before the call returns, one at a time as the SDK delivers them: one that a
// callback's own call answers runs after that callback has returned.
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;
using UnityEngine;

public delegate void InitDelegate();

public delegate void HideUnityDelegate(bool isUnityShown);

/// <summary>The answer of a call: its JSON text, or an error.</summary>
public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}

public sealed class FB
{
    public static bool IsInitialized { get; private set; }

    public static bool IsLoggedIn { get; private set; }

    public static string AppId { get; private set; }

    public static string UserId { get { return IsLoggedIn ? FacebookGraph.Me.Id : ""; } }

    public static void Init(InitDelegate onInitComplete, string appId, bool cookie = true, bool logging = true, bool status = true,
        bool xfbml = false, bool frictionlessRequests = true, HideUnityDelegate onHideUnity = null, string authResponse = null)
    {
        AppId = appId;
        IsInitialized = true;
        if (onInitComplete != null) onInitComplete();
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        if (!IsInitialized)
        {
            Answer(callback, null, "FB.Login: the SDK is not initialized");
            return;
        }
        IsLoggedIn = FacebookGraph.AcceptsLogin;
        FacebookGraph.GrantedScope = IsLoggedIn ? scope : null;
        var answer = new Dictionary<string, object> { { "is_logged_in", IsLoggedIn } };
        if (IsLoggedIn)
        {
            answer["user_id"] = FacebookGraph.Me.Id;
            answer["access_token"] = "stand-in-token-" + FacebookGraph.Me.Id;
        }
        else
        {
            answer["cancelled"] = true;
        }
        Answer(callback, Json.Serialize(answer), null);
    }

    public static void Logout()
    {
        IsLoggedIn = false;
        FacebookGraph.GrantedScope = null;
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData = null)
    {
        var fields = new Dictionary<string, string>();
        if (formData != null) foreach (var pair in formData) fields[pair.Key] = pair.Value;
        Answer(callback, method, query, fields);
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
    {
        Answer(callback, method, query, formData == null ? new Dictionary<string, string>() : new Dictionary<string, string>(formData.fields));
    }

    public static void AppRequest(string message, string[] to, string filters, string[] excludeIds, int? maxRecipients, string data,
        string title, FacebookDelegate callback)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, null, "FB.AppRequest: not logged in");
            return;
        }
        if (FacebookGraph.Friends.Count == 0)
        {
            Answer(callback, Json.Serialize(new Dictionary<string, object> { { "cancelled", true } }), null);
            return;
        }
        var recipients = new List<object>();
        foreach (FacebookGraph.Person friend in FacebookGraph.Friends)
            if (to == null || System.Array.IndexOf(to, friend.Id) >= 0) recipients.Add(friend.Id);
        string id = FacebookGraph.NextId();
        FacebookGraph.Requests.Add(new FacebookGraph.Request { Id = id, Title = title, Message = message, To = recipients });
        Answer(callback, Json.Serialize(new Dictionary<string, object> { { "request", id }, { "to", recipients } }), null);
    }

    public static void Feed(string toId = "", string link = "", string linkName = "", string linkCaption = "", string linkDescription = "",
        string picture = "", string mediaSource = "", string actionName = "", string actionLink = "", string reference = "",
        Dictionary<string, string[]> properties = null, FacebookDelegate callback = null)
    {
        if (!IsLoggedIn)
        {
            Answer(callback, null, "FB.Feed: not logged in");
            return;
        }
        var post = new Dictionary<string, string> { { "link", link }, { "name", linkName }, { "caption", linkCaption }, { "description", linkDescription }, { "picture", picture } };
        string id = FacebookGraph.Post(string.IsNullOrEmpty(toId) ? FacebookGraph.Me.Id : toId, post);
        Answer(callback, Json.Serialize(new Dictionary<string, object> { { "post_id", id } }), null);
    }

    /// <summary>The game running on Facebook's canvas (the player is signed in there): payments. Facebook answers a payment without a payment id (not
    /// paid) unless the test has approved it (FacebookGraph.ApprovePayment).</summary>
    public sealed class Canvas
    {
        public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
            string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate callback = null)
        {
            FacebookGraph.PaymentRequests.Add(product);
            string paymentId;
            if (FacebookGraph.TakeApprovedPayment(product, out paymentId))
                Answer(callback, Json.Serialize(new Dictionary<string, object> { { "payment_id", paymentId }, { "status", "completed" }, { "quantity", quantity } }), null);
            else
                Answer(callback, Json.Serialize(new Dictionary<string, object> { { "error_code", 1383010 }, { "error_message", "User canceled the order." } }), null);
        }
    }

    public sealed class AppEventLogger
    {
        public static void LogEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            FacebookGraph.AppEvents.Add(logEvent);
        }
    }

    private static void Answer(FacebookDelegate callback, HttpMethod method, string query, Dictionary<string, string> fields)
    {
        string error;
        string text = FacebookGraph.Query(method, query, fields, out error);
        Answer(callback, text, error);
    }

    private static readonly Queue<System.Action> pending = new Queue<System.Action>();
    private static bool answering;

    private static void Answer(FacebookDelegate callback, string text, string error)
    {
        if (callback == null) return;
        pending.Enqueue(() => callback(new FBResult(text ?? "", error)));
        if (answering) return;
        answering = true;
        try { while (pending.Count > 0) pending.Dequeue()(); }
        finally { answering = false; }
    }

    /// <summary>Back to the start: not initialized, logged out.</summary>
    public static void Reset()
    {
        IsInitialized = false;
        IsLoggedIn = false;
        AppId = null;
        pending.Clear();
    }
}

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}
