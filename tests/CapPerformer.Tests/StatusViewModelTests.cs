using System.Threading.Tasks;
using CapPerformer.Messages;
using CapPerformer.ViewModels.Status;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace CapPerformer.Tests
{
    public class StatusViewModelTests
    {
        [Fact]
        public void EveryMessageShowsWithItsLevelsColours()
        {
            var status = new StatusViewModel();

            void Check<T>(T message, string background, string text) where T : StatusMessage
            {
                Messenger.Default.Send(message);
                Assert.Equal(message.Message, status.Message);
                Assert.Equal(background, status.BackgroundColor);
                Assert.Equal(text, status.TextColor);
            }

            Check(new ErrorMessage("error"), "red", "White");
            Check(new InfoMessage("info"), "#FF007ACC", "White");
            Check(new NormalMessage("normal"), "White", "Black");
            Check(new OkMessage("ok"), "#B4FFA0", "Black");
            Check(new WarningMessage("warning"), "orange", "Black");
        }

        [Fact]
        public async Task TimedMessageClearsAndUntimedOneStays()
        {
            var status = new StatusViewModel();

            Messenger.Default.Send(new OkMessage("saved", 50));
            await TestCollection.WaitUntil(() => status.Message == string.Empty);
            Assert.Equal("White", status.BackgroundColor);

            // A newer untimed message is not wiped by the older message's timer.
            Messenger.Default.Send(new WarningMessage("loading", 50));
            Messenger.Default.Send(new ErrorMessage("failed"));
            await Task.Delay(300);
            Assert.Equal("failed", status.Message);
            Assert.Equal("red", status.BackgroundColor);
        }
    }
}
