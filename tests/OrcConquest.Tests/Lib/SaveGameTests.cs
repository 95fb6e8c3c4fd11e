using System;
using System.IO;
using OrcConquestLib;
using Xunit;

namespace OrcConquest.Tests
{
    /// <summary>
    /// Saving and loading the game. The save serializes the whole WorkingValues, whose board
    /// squares hold unit lists, and the serializer then loads SpyItem, which needs WPF; so only
    /// the load's failure path, which stops before the serializer, runs here.
    /// </summary>
    public class SaveGameTests
    {
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        public void LoadingAMissingOrEmptySaveFailsAndKeepsTheGameInPlay(string aContent)
        {
            Utility.Work = new WorkingValues();
            Utility.Work.mTurn = 7;
            Utility.Work.mScenarioName = "easy";
            string dir = Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "save.xml");
            try
            {
                if (aContent != null)
                    File.WriteAllText(file, aContent);

                Assert.False(Utility.Work.ReadFile(file, false));
                Assert.Equal((7, "easy"), (Utility.Work.mTurn, Utility.Work.mScenarioName));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
