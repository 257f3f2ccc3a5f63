using GalmeVan.Server.Results;
using Xunit;

namespace Game.Tests
{
    public class ResultJsonTests
    {
        [Fact]
        public void FixtureRoundTrips()
        {
            var f = new Fixture();
            f.parseJSON("{\"fixtureId\":\"f1\",\"teamAName\":\"Reds\",\"teamAScore\":\"12\",\"startDate\":\"bad\"}");
            var g = new Fixture();
            g.parseJSON(f.toJSON());
            Assert.Equal("f1", g.fixtureId);
            Assert.Equal("Reds", g.teamAName);
            Assert.Equal(12, g.teamAScore);
        }
    }
}
