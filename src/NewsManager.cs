using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The game's news (the news popup's pages): fetched from the backend's "News.JSON" data file (UpdateNews, polled by
/// RoutinePolling), each with its picture, thumbnail and the link its button follows. A news item not seen yet
/// lights the news button's badge, and the news popup is queued once (InvokeNewsPopup) when unseen news wait.
/// </summary>
public class NewsManager : MonoSingletonAuto<NewsManager>
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(NewsManager));

    private const string NewsFile = "News.JSON";
    private const string LastSeenNewsKey = "LastSeenNewsIndex";

    /// <summary>A page of the news as News.JSON holds it.</summary>
    public class NewsItem
    {
        /// <summary>Its number: a higher one is newer (the popup shows the newest first).</summary>
        public int index;

        public string title;

        /// <summary>The big picture's address.</summary>
        public string imgUrl;

        /// <summary>The thumbnail's address; the big picture when empty.</summary>
        public string thumbUrl;

        public string buttonText;

        /// <summary>Where the button goes: a deep link (ccb://...) or a web address; empty for no button.</summary>
        public string link;
    }

    private NewsItem[] news = new NewsItem[0];

    private bool newsWaiting;

    private readonly List<NewsButtonController> buttonControllers = new List<NewsButtonController>();

    private readonly Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();

    public NewsItem[] GetNews()
    {
        return news;
    }

    /// <summary>Asks the backend for the news; the badge lights when one is newer than the newest seen.</summary>
    public void UpdateNews()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(NewsFile, ApplyNews);
        MonoSingletonAuto<ServerDataManager>.Instance.DrainRequestedDataFiles(null, null);
    }

    private void ApplyNews(string data)
    {
        try
        {
            news = EPSJson.ToObject<NewsItem[]>(data, EPSJson.JsonLib.LitJson) ?? new NewsItem[0];
        }
        catch (Exception e)
        {
            Logger.Error("Failed to read the news", e);
            news = new NewsItem[0];
        }
        if (NewestIndex() > PlayerPrefs.GetInt(LastSeenNewsKey, -1))
        {
            SetNewsWaiting(true);
        }
    }

    private int NewestIndex()
    {
        int newest = -1;
        foreach (NewsItem item in news)
        {
            newest = Math.Max(newest, item.index);
        }
        return newest;
    }

    public bool NewNewsWaiting()
    {
        return newsWaiting;
    }

    /// <summary>Lights or clears the news buttons' badge; clearing marks the news seen.</summary>
    public void SetNewsWaiting(bool waiting)
    {
        newsWaiting = waiting;
        if (!waiting)
        {
            PlayerPrefs.SetInt(LastSeenNewsKey, NewestIndex());
        }
        buttonControllers.RemoveAll(b => b == null);
        foreach (NewsButtonController button in buttonControllers)
        {
            button.SetBadgeState(waiting);
        }
    }

    public void RegisterButtonController(NewsButtonController button)
    {
        if (!buttonControllers.Contains(button))
        {
            buttonControllers.Add(button);
        }
    }

    /// <summary>Queues the news popup when unseen news wait; true when it did.</summary>
    public bool InvokeNewsPopup()
    {
        if (!newsWaiting || news.Length == 0)
        {
            return false;
        }
        SetNewsWaiting(false);
        PopupManager.LaunchPopup(NewsPopup.Launch());
        return true;
    }

    /// <summary>Loads the thumbnails of the news, newest first as the popup shows them, into the cache and onto the images.</summary>
    public IEnumerator LoadImageCache(RawImage[] thumbnails, Texture2D[] cache)
    {
        var ordered = new List<NewsItem>(news);
        ordered.Sort((a, b) => b.index.CompareTo(a.index));
        for (int i = 0; i < ordered.Count && i < cache.Length; i++)
        {
            string url = string.IsNullOrEmpty(ordered[i].thumbUrl) ? ordered[i].imgUrl : ordered[i].thumbUrl;
            int slot = i;
            yield return StartCoroutine(FetchImage(url, tex => cache[slot] = tex));
            if (thumbnails != null && i < thumbnails.Length && thumbnails[i] != null && cache[i] != null)
            {
                thumbnails[i].texture = cache[i];
            }
        }
    }

    /// <summary>Loads a picture onto an image.</summary>
    public IEnumerator LoadImage(RawImage image, string url)
    {
        yield return StartCoroutine(FetchImage(url, tex =>
        {
            if (image != null && tex != null)
            {
                image.texture = tex;
            }
        }));
    }

    private IEnumerator FetchImage(string url, Action<Texture2D> done)
    {
        if (string.IsNullOrEmpty(url))
        {
            done(null);
            yield break;
        }
        Texture2D cached;
        if (imageCache.TryGetValue(url, out cached))
        {
            done(cached);
            yield break;
        }
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(url))
        {
            yield return request.SendWebRequest();
            if (request.isNetworkError || request.isHttpError)
            {
                Logger.Warn("Failed to load the news picture " + url + ": " + request.error);
                done(null);
                yield break;
            }
            Texture2D tex = DownloadHandlerTexture.GetContent(request);
            imageCache[url] = tex;
            done(tex);
        }
    }
}
