using Xunit;

namespace RALLAREX.OBRORO.Tests.Jobs
{
    public class StartTests
    {
        [Fact]
        public void LaunchingTheAppShowsTheLoginScreen()
        {
            using (var phone = new Phone())
            {
                Assert.Contains("Entry Driver ID:", phone.Screen);
                Assert.Contains("Entry PIN:", phone.Screen);
                Assert.Contains("[Button: Log In]", phone.Screen);
            }
        }
    }
}
