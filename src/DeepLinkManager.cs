using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's deep links ("ccbattle://&lt;host&gt;/&lt;path&gt;", also "ccb://"), from the device, an attribution's
/// click label (an invite: "ccbattle://invite/&lt;code&gt;") or a news item's link. A link is queued when it comes and
/// acted on by ProcessDeepLinks, which the home screen calls once it is up (at once when the home screen is up): an
/// invite keeps its code (PendingInviteCode) for the invite flow; a link whose host names a screen ("store") opens
/// that screen, which is handed the link (ScreenBase.HandleDeepLink: the store scrolls to the category its path
/// names); any other link goes to those listening to DeepLinkOpened (host, path), or is ignored.
/// </summary>
public class DeepLinkManager
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DeepLinkManager));

    private static DeepLinkManager m_inst;

    public static DeepLinkManager Instance
    {
        get
        {
            if (m_inst == null)
            {
                m_inst = new DeepLinkManager();
            }
            return m_inst;
        }
    }

    private static readonly Dictionary<string, string> screens = new Dictionary<string, string>
    {
        { "store", "Store UI" }
    };

    private readonly Queue<Uri> pending = new Queue<Uri>();

    /// <summary>The invite code of the last invite link, until the invite flow takes it (TakeInviteCode).</summary>
    public string PendingInviteCode { get; private set; }

    /// <summary>A link other than an invite: its host ("store", "clans"...) and its path parts.</summary>
    public event Action<string, string[]> DeepLinkOpened;

    /// <summary>Queues a link; it is acted on at the next ProcessDeepLinks.</summary>
    public void HandleDeeplink(Uri link)
    {
        if (link == null)
        {
            return;
        }
        string scheme = link.Scheme.ToLowerInvariant();
        if (scheme != "ccbattle" && scheme != "ccb")
        {
            Logger.WarnFormat("Not a game link: {0}", link);
            return;
        }
        Logger.InfoFormat("Deep link queued: {0}", link);
        pending.Enqueue(link);
        Zeus.UI.UIManager ui = UnityEngine.Object.FindObjectOfType<Zeus.UI.UIManager>();
        if (ui != null && ui.currentScreen == Zeus.UI.UIManager.HomeScreenName && !ui.isLoadingScreen())
        {
            ProcessDeepLinks();
        }
    }

    /// <summary>Acts on the queued links.</summary>
    public void ProcessDeepLinks()
    {
        while (pending.Count > 0)
        {
            Uri link = pending.Dequeue();
            string host = link.Host.ToLowerInvariant();
            string[] path = link.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();

            if (host == "invite")
            {
                if (path.Length > 0 && !string.IsNullOrEmpty(path[0]))
                {
                    PendingInviteCode = path[0];
                    Logger.InfoFormat("Invite code from a link: {0}", PendingInviteCode);
                }
                continue;
            }

            string screen;
            Zeus.UI.UIManager ui = UnityEngine.Object.FindObjectOfType<Zeus.UI.UIManager>();
            if (ui != null && screens.TryGetValue(host, out screen))
            {
                Logger.InfoFormat("Deep link opens {0}: {1}", screen, link);
                ui.OpenFromNavbar(screen, opened => opened.HandleDeepLink(link));
            }
            else if (DeepLinkOpened != null)
            {
                DeepLinkOpened(host, path);
            }
            else
            {
                Debug.Log("[DeepLink] nothing handles " + link);
            }
        }
    }

    /// <summary>The pending invite code, once: null when there is none.</summary>
    public string TakeInviteCode()
    {
        string code = PendingInviteCode;
        PendingInviteCode = null;
        return code;
    }
}
