// Stand-in for the chat server's client: no network; each reply is kept in an outbox.
using System.Collections.Generic;

namespace CALRIBEX.LANVARO.Api.Telegram.Client
{
    public class TelegramClient
    {
        private readonly string _apiKey;

        public TelegramClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        /// <summary>
        /// Every reply sent, oldest first.
        /// </summary>
        public static IList<SentReply> Outbox { get; } = new List<SentReply>();

        public void ReplyTo(string messageId, string text)
        {
            Outbox.Add(new SentReply(_apiKey, messageId, text));
        }
    }

    public class SentReply
    {
        public SentReply(string apiKey, string messageId, string text)
        {
            ApiKey = apiKey;
            MessageID = messageId;
            Text = text;
        }

        public string ApiKey { get; }

        public string MessageID { get; }

        public string Text { get; }
    }
}
