using System.Collections.Generic;
using HexPathLib;
using OrcConquestLib;

namespace OrcConquest.Tests
{
    /// <summary>
    /// The game state the tests share, set up as the main window does: settings built in code,
    /// fresh working values and the ring tables. Squares get no unit list, since units need WPF.
    /// </summary>
    internal static class TestGame
    {
        public static void Start()
        {
            Utility.mAllSettings = new AllSettings();
            Utility.mAllSettings.mTownSettings.CreateTownTypes();
            Utility.mAllSettings.mTerrainSettings.CreateTerrainTypes();
            Utility.Work = new WorkingValues();
            RingList.LoadRingLists(ref Utility.mEvenRings, ref Utility.mOddRings);
        }

        // Fills the game's board with aRows x aCols unowned squares of one terrain.
        public static GameBoard PlainBoard(int aRows, int aCols, Terrain.TerrainType aTerType = Terrain.TerrainType.CLEAR)
        {
            GameBoard gb = Utility.Work.Board;
            for (int r = 0; r < aRows; r++)
            {
                var row = new List<Square>();
                for (int c = 0; c < aCols; c++)
                    row.Add(new Square(r, c, aTerType, 0, 0, null, Utility.Side.UNKNOWN));
                gb.Squares.Add(row);
            }
            return gb;
        }
    }
}
