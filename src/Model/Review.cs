/*
 * Response envelopes, each with a status, a status text and a data payload: Review carries content
 * and a reply id, and Reply carries a ReplyData page of replies.
 */
namespace TalmeTra.Model
{
    public class Review
    {
        public string status { get; set; }
        public string statusText { get; set; }
        public ReviewData data { get; set; }
    }

    public class ReviewData
    {
        public string content { get; set; }
        public string replyId { get; set; }
    }

    public class Reply
    {
        public string status { get; set; }
        public string statusText { get; set; }
        public ReplyData data { get; set; }
    }
}
