// Stand-in for the phone SDK's Microsoft.Phone.Tasks launchers: Show() records the task on the phone's screen for the host to print.
using System;
using PhoneStub;

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications = 1,
        Music = 2
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        /// <summary>
        /// Show only prints the task in this stub, as every Show in this file does; on the phone
        /// the launcher takes the foreground and the app is deactivated.
        /// </summary>
        public void Show()
        {
            if (Uri == null)
            {
                throw new InvalidOperationException("WebBrowserTask.Uri is not set.");
            }
            Screen.Show("Browser: " + Uri);
        }
    }

    public sealed class SmsComposeTask
    {
        public string Body { get; set; }

        public void Show()
        {
            Screen.Show("SMS: " + Body);
        }
    }

    public sealed class EmailComposeTask
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            Screen.Show("Mail: subject=\"" + Subject + "\" body=\"" + Body + "\"");
        }
    }

    public sealed class MarketplaceDetailTask
    {
        public MarketplaceDetailTask()
        {
            ContentType = MarketplaceContentType.Applications;
        }

        public MarketplaceContentType ContentType { get; set; }

        public string ContentIdentifier { get; set; }

        public void Show()
        {
            Screen.Show("Store detail: " + ContentType + " " + (ContentIdentifier ?? "(this app)"));
        }
    }

    public sealed class MarketplaceReviewTask
    {
        public void Show()
        {
            Screen.Show("Store review: this app");
        }
    }
}
