using System;
using System.Collections.Generic;
using App.Core;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>
/// Lädt den Nachrichtenstrom für die Überschriften.
/// </summary>
public class StateGameMenuLoadingNews : State
{
    /// <summary>
    /// Eine Nachrichtenüberschrift mit ihrem Verweis.
    /// </summary>
    public class NewsItem
    {
        public string title;
        public string link;
    }

    /// <summary>
    /// Wird aufgerufen, wenn die Nachrichtenüberschriften vollständig geladen sind.
    /// </summary>
    public delegate void NewsLoadedHandler();

    /// <summary>
    /// Die maximale Anzahl der Nachrichten, die geladen werden sollen.
    /// </summary>
    public static int MAX_NEWS_COUNT = 10;

    /// <summary>
    /// Die maximale Zeitdauer, die gewartet wird.
    /// </summary>
    public static float TIMEOUT_S = 10f;

    /// <summary>
    /// Wird aufgerufen, wenn die Nachrichtenüberschriften vollständig geladen sind.
    /// </summary>
    public NewsLoadedHandler OnNewsLoaded;

    /// <summary>
    /// Der Zeitpunkt, an welchem das Laden gestartet wurde.
    /// </summary>
    private float mLoadingStartTime;

    /// <summary>
    /// Das Ergebnis des Ladevorgangs.
    /// </summary>
    private WWW mLoadNewsFeed;

    /// <summary>
    /// Die Liste mit Nachrichtenüberschriften.
    /// </summary>
    private List<NewsItem> mNewsItems;

    /// <summary>
    /// Erzeugt ein neues Objekt vom Typ "StateGameMenuLoadingNews".
    /// </summary>
    public StateGameMenuLoadingNews()
    {
        this.mLoadNewsFeed = null;
        this.mLoadingStartTime = 0f;
    }

    /// <summary>
    /// Die Liste mit Nachrichtenüberschriften.
    /// </summary>
    public List<NewsItem> NewsItems
    {
        get
        {
            return this.mNewsItems;
        }
        private set
        {
            this.mNewsItems = value;
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // Nothing happens until LoadNews has started a request.
        if (this.mLoadNewsFeed != null)
        {
            if (this.mLoadNewsFeed.isDone)
            {
                // Only a finished request without error is parsed and reported. Errors and
                // timeouts finish the state without calling OnNewsLoaded.
                if (this.mLoadNewsFeed.error == null)
                {
                    Global.LogCategoryInfo(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): loading finished", null);
                    this.ParseNews();
                    if (this.OnNewsLoaded != null)
                    {
                        this.OnNewsLoaded();
                    }
                }
                else
                {
                    Global.LogCategoryInfo(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): an error occurred (" + this.mLoadNewsFeed.error + ")", null);
                }
                this.Finish();
            }
            else if (Global.RealtimeSeconds() > this.mLoadingStartTime + TIMEOUT_S)
            {
                Global.LogCategoryInfo(LogCat.STATE, "StateGameMenuLoadingNews.UpdateOrdered(): timed out", null);
                this.Finish();
            }
        }
    }

    /// <summary>
    /// Lädt der Nachrichtenstrom von der angegebenen URL.
    /// </summary>
    public void LoadNews(string url)
    {
        this.mLoadNewsFeed = new WWW(url);
        this.mLoadingStartTime = Global.RealtimeSeconds();
        Global.LogCategoryInfo(LogCat.STATE, "StateGameMenuLoadingNews.Load(" + url + ")", null);
    }

    /// <summary>
    /// Liest den Nachrichtenstrom aus und parst ihn.
    /// </summary>
    public void ParseNews()
    {
        System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
        // With no resolver, external DTDs and entities are not fetched while parsing.
        doc.XmlResolver = null;
        // A fresh list is created before parsing, so after any parse, even a failed one, NewsItems
        // is non-null.
        this.NewsItems = new List<NewsItem>();
        try
        {
            string stringContent = this.mLoadNewsFeed.text;
            // Wenn nicht korrekt seperiert dann...
            if (!stringContent.StartsWith("<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\">", true, null))
            {
                // ..verbauen wir eine Website Url
                stringContent = "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><channel><item><title>" + StringTable.Translate("StateMenuMain.NewsContentError") + "</title><link>" + StringTable.Translate("WebsiteUrl") + "</link></item></channel></rss>";
            }
            doc.LoadXml(stringContent);
            System.Xml.XmlNodeList items = doc.GetElementsByTagName("item");
            // For example, a feed with 25 items yields at most the first 10.
            for (int iItem = 0; iItem < Math.Min(MAX_NEWS_COUNT, items.Count); iItem++)
            {
                System.Xml.XmlNode item = items[iItem];
                NewsItem newsItem = new NewsItem();
                newsItem.title = string.Empty;
                newsItem.link = string.Empty;
                // Items lacking a title or link are logged and skipped, so the list can hold fewer
                // entries than were read.
                System.Xml.XmlNode nodeTitle = item.SelectSingleNode("title");
                if (nodeTitle == null)
                {
                    Global.LogCategoryError(LogCat.STATE, "StateGameMenuLoadNews: no title node in entry " + iItem, null);
                    continue;
                }
                newsItem.title = nodeTitle.InnerText;
                System.Xml.XmlNode nodeLink = item.SelectSingleNode("link");
                if (nodeLink == null)
                {
                    Global.LogCategoryError(LogCat.STATE, "StateGameMenuLoadNews: no link node in entry " + iItem, null);
                    continue;
                }
                newsItem.link = nodeLink.InnerText;
                NewsItems.Add(newsItem);
            }
        }
        catch (System.Xml.XmlException e)
        {
            // Malformed XML fails in LoadXml, leaving NewsItems empty but not null.
            Global.LogCategoryErrorWithException(LogCat.STATE, "StateGameMenuLoadNews: XML Exception (" + e.Message + ")", e, null);
        }
    }
}
