/*
 * Turns one incoming chat message into a saved Expense. Process finds the activity for the bot and
 * the declarer for the sender. It fills the status block and stores any photo or document as the
 * invoice image. It then saves the expense, replies on the channel with its mutation ID and
 * broadcasts the new expense to the accountant profile.
 */
using System;
using System.Linq;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Meta.Security.Filter.Accounting;
using CALRIBEX.LANVARO.Meta.Module;


namespace CALRIBEX.LANVARO.Meta.Bot.DocumentProcessor
{
    public class ExpenseReceipt : IDocumentProcessor
    {
        private ITelegramUser GetDeclarer( String id )
        {
            // Matches the given id against the channel ID of users' outbound links.
            // SingleOrDefault returns null when no user matches and throws when more than one
            // does.
            return EntityStore.Query<ITelegramUser>().Where( i => i.TelegramUsers.Any( j => j.Settings.Status == ProcessStatus.Outbound && j.Channel.ID == id ) ).SingleOrDefault();
        }
        public void Process( IChannel channel, Message message )
        {
            Model.Telegram.Bot bot = Model.Telegram.Bot.GetByName( message.Bot );
            var activities = EntityStore.Query<GeneralActivity>().Where(i => i.ExpenseManagement.VirtualAssistant.Name == message.Bot);
            Expense expense = new Expense();
            // An activity is set only when exactly one is tied to this bot's name; with none or
            // several, Activity stays unset.
            if (activities.Count() == 1)
            {
                expense.Activity = activities.Single();
            }
            expense.Description = message.Text;
            expense.Declarer = GetDeclarer( message.Sender );
            expense.Status = new JournalStatusSettings();
            expense.Status.ReceivedBy = bot;
            // Joins message and channel IDs, so message 57 on channel "abc" is stored as "57@abc".
            expense.Status.MessageID = string.Format( "{0}@{1}", message.ID, channel.ID );
            expense.Status.ReceivedDate = DateTime.UtcNow;
            switch ( message.Type )
            {
                // Photos get the fixed name "expense.jpg", while documents keep the sender's
                // filename. Any other message type leaves Invoice unset.
                case MessageType.Photo:
                    expense.Invoice = new EntityImage();
                    expense.Invoice.Filename = "expense.jpg";
                    EntityHelper.Save( expense.Invoice );
                    expense.Invoice.Write( message.Photo );
                    break;
                case MessageType.Document:
                    expense.Invoice = new EntityImage();
                    expense.Invoice.Filename = message.Filename;
                    EntityHelper.Save( expense.Invoice );
                    expense.Invoice.Write( message.Document );
                    break;
            }
            EntityHelper.Save( expense, false );
            // MutationID is read only after the save above.
            channel.Reply( string.Format( Resources.Message.ExpenseAdded, expense.MutationID ) );
            
            // If no declarer was found, the null Declarer interpolates as empty text.
            Application.Current.ChannelManager.Broadcast( AccountingModule.ACCOUNTANT_PROFILE, expense, $"{expense.Declarer} added a new expense" );
        }
    }
}
