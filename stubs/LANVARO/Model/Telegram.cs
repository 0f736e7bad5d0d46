// Stand-in for the platform: the chat bot's model, as the accounting module uses it.
using System.Collections.Generic;
using System.Linq;

namespace CALRIBEX.LANVARO.Model.Telegram
{
    public class Bot : Entity
    {
        public virtual string Name { get; set; }

        public virtual string ApiKey { get; set; }

        public static Bot GetByName(string name)
        {
            return EntityStore.Query<Bot>().Where(i => i.Name == name).SingleOrDefault();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Someone who talks to a bot through one or more channels.
    /// </summary>
    public interface ITelegramUser : IEntity
    {
        ISet<TelegramUser> TelegramUsers { get; set; }
    }

    /// <summary>
    /// One channel of a user, with the state of its link.
    /// </summary>
    public class TelegramUser
    {
        public virtual IChannel Channel { get; set; }

        public virtual TelegramUserSettings Settings { get; set; }
    }

    public class TelegramUserSettings
    {
        public virtual ProcessStatus Status { get; set; }
    }

    public enum ProcessStatus
    {
        Inbound,
        Outbound
    }

    /// <summary>
    /// A plain person who can use the bot.
    /// </summary>
    public class Person : Entity, ITelegramUser
    {
        public virtual string Name { get; set; }

        public virtual ISet<TelegramUser> TelegramUsers { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public interface IChannel
    {
        string ID { get; }

        void Reply(string text);
    }

    /// <summary>
    /// A chat with one sender; it keeps the replies sent to it.
    /// </summary>
    public class Channel : IChannel
    {
        public Channel(string id)
        {
            ID = id;
        }

        public string ID { get; }

        public IList<string> Replies { get; } = new List<string>();

        public void Reply(string text)
        {
            Replies.Add(text);
        }
    }

    public enum MessageType
    {
        Text,
        Photo,
        Document
    }

    public class Message
    {
        public string ID { get; set; }

        /// <summary>
        /// The name of the bot that received the message.
        /// </summary>
        public string Bot { get; set; }

        /// <summary>
        /// The channel ID of the sender.
        /// </summary>
        public string Sender { get; set; }

        public string Text { get; set; }

        public MessageType Type { get; set; }

        public byte[] Photo { get; set; }

        public byte[] Document { get; set; }

        public string Filename { get; set; }
    }

    public interface IDocumentProcessor
    {
        void Process(IChannel channel, Message message);
    }
}
