/*
 * Tests two ways expenses arrive without a form: the daily processes that file scheduled payments
 * as open expenses, and the Telegram module that turns a photo or document sent to a bot into an
 * expense. The scheduler test moves the application's clock through LocalDateTime before each
 * RunDailyProcesses call. The chat tests pass messages to Receive and then inspect the stored
 * expense, the channel's replies, the broadcasts and the Telegram outbox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CALRIBEX.LANVARO.Api.Telegram.Client;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Accounting;
using CALRIBEX.LANVARO.Model.Telegram;
using CALRIBEX.LANVARO.Module.Telegram;
using Xunit;

namespace CALRIBEX.LANVARO.Meta.Tests
{
    public class ChatAndScheduleTests
    {
        private readonly Books _books = new Books();

        /// <summary>
        /// Adds a 200 rent payment due on day 15 to the activity's list, with a newly saved Rent
        /// category and the books' organisation as creditor. The scheduled payment itself is not
        /// saved on its own.
        /// </summary>
        private ScheduledPayment Schedule(GeneralActivity activity, bool enabled = true)
        {
            var payment = new ScheduledPayment { Enabled = enabled, DayOfMonth = 15, Amount = 200, Category = _books.NewCategory("Rent"), Creditor = _books.Organisation, Description = "Rent" };
            activity.ScheduledPayments.Add(payment);
            return payment;
        }

        [Fact]
        public void TheSchedulerFilesEachDuePaymentOnceOnItsDay()
        {
            // The renderer writes the expense description as the receipt file, so the test can
            // read Rent back from the invoice.
            _books.Module.SetReceiptRenderer(e => new FileContent("rent.pdf", Encoding.UTF8.GetBytes(e.Description)));
            var payment = Schedule(_books.Activity);
            // A disabled schedule and a schedule on an archived activity must both be passed over.
            Schedule(_books.Activity, enabled: false);
            var archived = new GeneralActivity { Name = "Closed", Archived = true };
            EntityHelper.Save(archived);
            Schedule(archived);

            // Day 14, the day before the due day, files nothing.
            _books.Application.LocalDateTime = new DateTime(2024, 5, 14, 3, 0, 0);
            _books.Application.RunDailyProcesses();
            Assert.Empty(EntityStore.Query<Expense>());

            // Running twice on the 15th still gives one expense: of the three schedules, the
            // disabled and archived ones are skipped and the enabled one is filed only once.
            _books.Application.LocalDateTime = new DateTime(2024, 5, 15, 3, 0, 0);
            _books.Application.RunDailyProcesses();
            _books.Application.RunDailyProcesses();

            var expense = Assert.Single(EntityStore.Query<Expense>());
            Assert.Equal((JournalStatus.Open, 200m, "Rent", "Rent"), (expense.Status.Status, expense.Amount, expense.Expenses.Single().Category.Name, expense.Description));
            Assert.Same(_books.Organisation, expense.Creditor);
            Assert.Same(_books.Activity, expense.Activity);
            Assert.Equal(("rent.pdf", "Rent"), (expense.Invoice.Filename, Encoding.UTF8.GetString(expense.Invoice.Read())));
            // The test only checks that a scheduled date is recorded, not what the date is.
            Assert.NotNull(payment.LastScheduledDate);

            // A month later the same schedule is due again, which gives a second expense.
            _books.Application.LocalDateTime = new DateTime(2024, 6, 15, 3, 0, 0);
            _books.Application.RunDailyProcesses();
            Assert.Equal(2, EntityStore.Query<Expense>().Count());
        }

        [Fact]
        public void APhotoSentToTheBotBecomesAnExpenseOfItsActivity()
        {
            // The bot's name, assistant, is the name each message gives, and the bot is made the
            // activity's virtual assistant.
            var bot = new Model.Telegram.Bot { Name = "assistant", ApiKey = "key" };
            EntityHelper.Save(bot);
            _books.Activity.ExpenseManagement = new ExpenseManagementSettings { VirtualAssistant = bot };
            var channel = new Channel("chat-1");
            // Ann has a Telegram user on the same channel the message comes from, and the test
            // expects her to become the declarer.
            var ann = new Person { Name = "Ann", TelegramUsers = new HashSet<TelegramUser> { new TelegramUser { Channel = channel, Settings = new TelegramUserSettings { Status = ProcessStatus.Outbound } } } };
            EntityHelper.Save(ann);
            var telegram = _books.Application.ResolveModule<TelegramModule>(true);

            telegram.Receive(channel, new Message { ID = "7", Bot = "assistant", Sender = "chat-1", Text = "Lunch", Type = MessageType.Photo, Photo = new byte[] { 1, 2 } });

            var expense = Assert.Single(EntityStore.Query<Expense>());
            // The stored message ID joins the message ID and the sender with an @, so 7 and chat-1
            // give 7@chat-1. A photo is stored as expense.jpg.
            Assert.Equal(("Lunch", "7@chat-1", "expense.jpg"), (expense.Description, expense.Status.MessageID, expense.Invoice.Filename));
            Assert.Equal(new byte[] { 1, 2 }, expense.Invoice.Read());
            Assert.Same(ann, expense.Declarer);
            Assert.Same(_books.Activity, expense.Activity);
            Assert.Same(bot, expense.Status.ReceivedBy);
            // The sender gets one reply containing the new expense's mutation ID, and the
            // accountant profile gets one broadcast naming Ann.
            Assert.Contains(expense.MutationID, Assert.Single(channel.Replies));
            var broadcast = Assert.Single(_books.Application.ChannelManager.Broadcasts);
            Assert.Equal(("accountant", (IEntity)expense, "Ann added a new expense"), (broadcast.Profile, broadcast.Entity, broadcast.Text));

            // Once the expense has an item and is approved, exactly one message goes out with the
            // bot's API key and the original message ID.
            expense.AddExpense(_books.NewCategory("Food"), 12);
            expense.Approve(_books.Bank, 0);
            Assert.Equal(("key", "7@chat-1"), (TelegramClient.Outbox.Single().ApiKey, TelegramClient.Outbox.Single().MessageID));
        }

        [Fact]
        public void ADocumentFromAnUnknownSenderToASharedBotLeavesActivityAndDeclarerOpen()
        {
            // The bot serves two activities, and no saved person has a Telegram user on chat-2.
            var bot = new Model.Telegram.Bot { Name = "assistant" };
            EntityHelper.Save(bot);
            _books.Activity.ExpenseManagement = new ExpenseManagementSettings { VirtualAssistant = bot };
            EntityHelper.Save(new GeneralActivity { Name = "Second", ExpenseManagement = new ExpenseManagementSettings { VirtualAssistant = bot } });
            var channel = new Channel("chat-2");
            var telegram = _books.Application.ResolveModule<TelegramModule>(true);

            // The text message creates no expense; only the document does, as the Single below
            // shows.
            telegram.Receive(channel, new Message { ID = "8", Bot = "assistant", Sender = "chat-2", Text = "Hello", Type = MessageType.Text });
            telegram.Receive(channel, new Message { ID = "9", Bot = "assistant", Sender = "chat-2", Type = MessageType.Document, Document = new byte[] { 3 }, Filename = "bill.pdf" });

            var expense = Assert.Single(EntityStore.Query<Expense>());
            Assert.Equal(("bill.pdf", "9@chat-2"), (expense.Invoice.Filename, expense.Status.MessageID));
            // With the bot shared by two activities and the sender unknown, both the activity and
            // the declarer stay null.
            Assert.Null(expense.Activity);
            Assert.Null(expense.Declarer);
        }
    }
}
