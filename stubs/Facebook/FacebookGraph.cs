// Stand-in for Facebook's servers behind the SDK stand-in (FB.cs): the social graph it answers from. The player's
// account (Me), their friends with whether each has the game installed, the posts of each feed, the app requests
// sent, the app events logged, the graph objects (the game's products) and the payments asked for and approved (only a
// test's own call approves one). A test or the Player sets it up; Reset brings back the default account.
using System.Collections.Generic;
using Facebook;
using Facebook.MiniJSON;

public static class FacebookGraph
{
    public class Person
    {
        public string Id;
        public string Name;
        public string Email;
        public bool Installed;
    }

    public class Request
    {
        public string Id;
        public string Title;
        public string Message;
        public List<object> To;
    }

    /// <summary>The player's account.</summary>
    public static Person Me;

    public static List<Person> Friends;

    /// <summary>Posts by feed owner id, each post's fields (link, name, caption, description, picture, message).</summary>
    public static Dictionary<string, List<Dictionary<string, string>>> Feeds;

    public static List<Request> Requests;

    public static List<string> AppEvents;

    /// <summary>Graph objects by id (the game's products: title, description, url, data.price).</summary>
    public static Dictionary<string, string> Objects;

    /// <summary>The product URLs a payment dialog was opened for.</summary>
    public static List<string> PaymentRequests;

    private static List<string> approvedPayments;

    /// <summary>False when the player cancels the login dialog.</summary>
    public static bool AcceptsLogin;

    public static string GrantedScope;

    /// <summary>Friends a page of me/friends holds; the rest follow through paging.next.</summary>
    public static int PageSize;

    private static int lastId;

    static FacebookGraph()
    {
        // the graph's first use (the game's first app event, after FB.Init) must not take the SDK back to the start
        ResetGraph();
    }

    public static void Reset()
    {
        ResetGraph();
        FB.Reset();
    }

    private static void ResetGraph()
    {
        Me = new Person { Id = "100000000000001", Name = "Test User1", Email = "test.user@mail.example", Installed = true };
        Friends = new List<Person>
        {
            new Person { Id = "100000000000002", Name = "Test User2", Installed = true },
            new Person { Id = "100000000000003", Name = "Test User3", Installed = false },
            new Person { Id = "100000000000004", Name = "Test User4", Installed = true }
        };
        Feeds = new Dictionary<string, List<Dictionary<string, string>>>();
        Requests = new List<Request>();
        AppEvents = new List<string>();
        Objects = new Dictionary<string, string>();
        PaymentRequests = new List<string>();
        approvedPayments = new List<string>();
        AcceptsLogin = true;
        GrantedScope = null;
        PageSize = 25;
        lastId = 0;
    }

    /// <summary>A test's own call: the player pays for the next payment of this product URL.</summary>
    public static void ApprovePayment(string productUrl)
    {
        approvedPayments.Add(productUrl);
    }

    internal static bool TakeApprovedPayment(string productUrl, out string paymentId)
    {
        paymentId = null;
        if (!approvedPayments.Remove(productUrl)) return false;
        paymentId = NextId();
        return true;
    }

    internal static string NextId()
    {
        return "9000" + (++lastId);
    }

    internal static string Post(string owner, Dictionary<string, string> post)
    {
        List<Dictionary<string, string>> feed;
        if (!Feeds.TryGetValue(owner, out feed)) Feeds[owner] = feed = new List<Dictionary<string, string>>();
        string id = owner + "_" + NextId();
        post["id"] = id;
        feed.Add(post);
        return id;
    }

    /// <summary>Answers a Graph API query as JSON, or sets error (not logged in, unknown path).</summary>
    internal static string Query(HttpMethod method, string query, Dictionary<string, string> fields, out string error)
    {
        error = null;
        string graphObject;
        if (method == HttpMethod.GET && Objects.TryGetValue(query, out graphObject))
        {
            return graphObject; // public objects (the game's products) are read with the app's own token
        }
        if (!FB.IsLoggedIn)
        {
            error = "OAuthException: an active access token must be used";
            return null;
        }
        string path = query;
        var parameters = new Dictionary<string, string>();
        int q = query.IndexOf('?');
        if (q >= 0)
        {
            path = query.Substring(0, q);
            foreach (string pair in query.Substring(q + 1).Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0) parameters[pair.Substring(0, eq)] = pair.Substring(eq + 1);
            }
        }
        path = path.Replace("/" + Me.Id + "/", "me/");
        if (path.StartsWith(Me.Id)) path = "me" + path.Substring(Me.Id.Length);
        if (method == HttpMethod.GET && path == "me")
        {
            var me = new Dictionary<string, object> { { "id", Me.Id }, { "name", Me.Name } };
            if (!string.IsNullOrEmpty(Me.Email) && GrantedScope != null && GrantedScope.Contains("email")) me["email"] = Me.Email;
            return Json.Serialize(me);
        }
        if (method == HttpMethod.GET && path == "me/friends")
        {
            int offset = 0;
            string value;
            if (parameters.TryGetValue("offset", out value)) int.TryParse(value, out offset);
            var data = new List<object>();
            for (int i = offset; i < Friends.Count && i < offset + PageSize; i++)
            {
                var friend = new Dictionary<string, object> { { "id", Friends[i].Id }, { "name", Friends[i].Name } };
                if (parameters.ContainsKey("fields") && parameters["fields"].Contains("installed")) friend["installed"] = Friends[i].Installed;
                data.Add(friend);
            }
            var answer = new Dictionary<string, object> { { "data", data } };
            if (offset + PageSize < Friends.Count)
            {
                string next = "https://graph.facebook.com/me/friends?" + (parameters.ContainsKey("fields") ? "fields=" + parameters["fields"] + "&" : "") + "offset=" + (offset + PageSize);
                answer["paging"] = new Dictionary<string, object> { { "next", next } };
            }
            return Json.Serialize(answer);
        }
        if (method == HttpMethod.POST && (path.EndsWith("/feed") || path == "me/photos"))
        {
            string owner = path == "me/photos" ? "me" : path.Substring(0, path.Length - "/feed".Length);
            if (owner == "me") owner = Me.Id;
            return Json.Serialize(new Dictionary<string, object> { { "id", Post(owner, new Dictionary<string, string>(fields)) } });
        }
        error = "GraphMethodException: unsupported request " + method + " " + query;
        return null;
    }
}
