// Stand-in for the NativeShare plugin (the device's share sheet) as SocialUI calls it. No share sheet is opened:
// the share requests are kept for a test to read.
using System.Collections.Generic;

public static class NativeShare
{
    public sealed class ShareRequest
    {
        public string Body;
        public string FilePath;
        public string Url;
        public string Subject;
        public string MimeType;
        public bool Chooser;
        public string ChooserText;
    }

    private static readonly object Gate = new object();
    private static readonly List<ShareRequest> shares = new List<ShareRequest>();

    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
    {
        lock (Gate)
        {
            shares.Add(new ShareRequest { Body = body, FilePath = filePath, Url = url, Subject = subject, MimeType = mimeType, Chooser = chooser, ChooserText = chooserText });
        }
    }
}
