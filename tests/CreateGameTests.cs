using System.Linq;
using ContentModel;
using Telmero.Storage;
using Xunit;

namespace Tests
{
    public class CreateGameTests
    {
        [Fact]
        public void NewGameIsBuiltFromTheOfficialContent()
        {
            RootObject game = NewGame.Create();

            Assert.NotNull(game.DateAndTimeSystem.CurrentDateTime);
            Assert.Equal(360, Repository.GetList<DateAM>().Count);
            Assert.Contains(Repository.GetList<Music>(), p => p.Name == "Silence");
        }
    }
}
