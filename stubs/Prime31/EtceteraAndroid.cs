// Stand-in for Prime31's Etcetera plugin for Android (Prime31.EtceteraAndroid) as EPSEmailManager calls it. No mail
// app is opened: the composer requests are kept for a test to read.
using System.Collections.Generic;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public sealed class EmailRequest
        {
            public string ToAddress;
            public string Subject;
            public string Text;
            public bool IsHtml;
        }

        private static readonly object Gate = new object();
        private static readonly List<EmailRequest> emails = new List<EmailRequest>();

        public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
        {
            lock (Gate)
            {
                emails.Add(new EmailRequest { ToAddress = toAddress, Subject = subject, Text = text, IsHtml = isHTML });
            }
        }
    }
}
