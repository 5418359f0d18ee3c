using Common.Utils;
using Xunit;

namespace CapPerformer.Tests
{
    public class NameValidatorTests
    {
        [Fact]
        public void NamesTakeOnlyLettersDigitsAndUnderscoreMinusPlusExclamation()
        {
            Assert.True("Beer_2-old+new!".ValidateDirectoryName());
            Assert.False("Beer caps".ValidateDirectoryName());
            Assert.False("Beer.old".ValidateDirectoryName());

            Assert.True("cap_12.jpg".ValidateFileName());
            Assert.True("cap_12.png".ValidateFileName());
            Assert.True("cap_12.bmp".ValidateFileName());
            Assert.False("cap_12.JPG".ValidateFileName());
            Assert.False("cap_12.gif".ValidateFileName());
            Assert.False("cap 12.jpg".ValidateFileName());
            Assert.False("cap_12".ValidateFileName());
        }
    }
}
