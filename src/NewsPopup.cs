/*
 * Shows news items in a popup and acts on the selected item's link. Start takes the items from
 * NewsManager, sorts them by index from highest to lowest, and starts filling a texture cache of
 * the same length. When that finishes, the first cached texture becomes the main image.
 * OpenNewsItem changes currentIndex and the main image, and OnButtonPressed opens the link of the
 * item at currentIndex. Positions in messages, NewsImageCache and the index passed to OpenNewsItem
 * all refer to the same sorted order.
 */
using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using HorizontalOrVerticalLayoutGroup = UnityEngine.UI.HorizontalOrVerticalLayoutGroup;
using JetBrains.Annotations;

public class NewsPopup : AbstractPopupController
{
    private enum MessageFields
    {
        Title,
        ImageUrl,
        ThumbnailURL,
        ButtonText,
        ButtonUrl
    }

    private const string prefabPath = "UIScreensTemp/Popup/NewsDialog";

    private NewsManager.NewsItem[] messages;

    private int currentIndex;
    public RawImage MainImage; // big image in game, refers to each news item
    public RawImage[] Thumbnails; // small images

    private static bool loadingNews = false;

    private Texture2D[] NewsImageCache;

    public GameObject button;
    public Text ButtonText;

    private const string STORE_REDIRECT_PREFIX = "ccb://store/";
    private const char SPLIT_CHARACTER = '/';

    private void Start()
    {
        NewsManager.NewsItem[] news = MonoSingletonAuto<NewsManager>.Instance.GetNews();
        // Sorting by descending index turns items with indices 1, 3 and 2 into the order 3, 2, 1,
        // so item 3 sits at position 0 and supplies the first main image.
        messages = news.OrderByDescending((NewsManager.NewsItem m) => m.index).ToArray();
        NewsImageCache = new Texture2D[messages.Length];

        StartCoroutine(LoadInImages(Thumbnails, NewsImageCache));

        CanExitWithNoResponse = true;
        UpdateButton();
    }

    private IEnumerator LoadInImages(RawImage[] Thumbnails, Texture2D[] NewsImageCache)
    {
        // The cache is read only after NewsManager's loading coroutine has completed.
        yield return StartCoroutine(MonoSingletonAuto<NewsManager>.Instance.LoadImageCache(Thumbnails, NewsImageCache));
        // Guards both an empty news list and a first slot that was not filled.
        if (NewsImageCache.Length > 0 && NewsImageCache[0] != null)
        {
            MainImage.texture = NewsImageCache[0];
        }
    }

    private void UpdateButton()
    {
    }

    public static NewsPopup Launch()
    {
        NewsPopup newsPopup = (NewsPopup)UnityEngine.Object.Instantiate(Resources.Load<NewsPopup>("UIScreensTemp/Popup/NewsDialog"));

        return newsPopup;
    }

    public void OnButtonPressed()
    {
        // With no news items, the button does nothing.
        if (messages.Length > 0)
        {
            NewsManager.NewsItem newsItem = messages[currentIndex];
            string text = newsItem.link;

            if (!string.IsNullOrEmpty(text))
            {
                // new Uri throws UriFormatException for a relative or malformed link, so the link
                // must be an absolute URI.
                Uri inputUri = new Uri(text);
                // The scheme is compared in lowercase. "ccb" and "ccbattle" links are handed to
                // DeepLinkManager, and any other scheme, such as https, is opened by the OS
                // through Application.OpenURL.
                string scheme = inputUri.Scheme.ToLower();

                switch (scheme)
                {
                    case "ccb":
                    case "ccbattle":
                        DeepLinkManager.Instance.HandleDeeplink(inputUri);
                        break;
                    default:
                        Application.OpenURL(text);
                        break;
                }
            }
        }
    }

        [PublicAPI]
    public void OpenNewsItem(int index)
    {
        if (messages.Length > 0)
        {
            currentIndex = index;
            NewsManager.NewsItem newsItem = this.messages[currentIndex];

            // A cached texture is shown immediately; otherwise NewsManager is asked to load the
            // item's imgUrl straight into MainImage.
            if(NewsImageCache[index] != null)
            {
                MainImage.texture = NewsImageCache[index];
            }
            else
            {
                StartCoroutine(MonoSingletonAuto<NewsManager>.Instance.LoadImage(MainImage, newsItem.imgUrl));
            }

            UpdateButton();
        }
    }

    public override void SetInteractive(bool isInteractive)
    {
    }

    public override void Close()
    {
        // Closing destroys the whole popup GameObject, along with any coroutines it started.
        UnityEngine.Object.Destroy(((Component)this).gameObject);
    }
}
