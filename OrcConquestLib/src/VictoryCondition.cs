/*
 * Describes a scenario's win and loss goals and checks them against the live game held in
 * Utility.Work. LoadConditionsFromScenario builds the goal list for a scenario name. GetProgress
 * tests one goal for a side's alliance and writes a status line. GetResultProgress walks a list of
 * goals in order, colours each line by whether it is met and folds the outcomes into one
 * GameEndType. The checks read the board, alliances and turn counter at call time, so Utility.Work
 * must be loaded before any of them runs.
 */
using System.Collections.Generic;
using System.Drawing;
using CommonLib;

namespace OrcConquestLib
{
    public class VictoryCondition
    {
        /// <summary>
        /// Sentinel for Int1 meaning the whole count on the board rather than a fixed number;
        /// GetProgress then compares against the board total, never against 999 itself.
        /// </summary>
        public const int ALL = 999;
        /// <summary>
        /// Fixed ruins target used by the golden scenario.
        /// </summary>
        public const int RAIDED_COUNT = 15;

        /// <summary>
        /// VResult tells GetResultProgress what an unmet goal means: LOSS stops at once,
        /// VICTORY_OPTIONAL marks a goal that may be skipped, anything else gives NONE. As a return
        /// value, VICTORY means no goal was unmet.
        /// </summary>
        public enum GameEndType { VICTORY, VICTORY_OPTIONAL, LOSS, NONE }
        public GameEndType VResult { get; set; }

        public enum VictoryType { DWELLINGS, CAPITALS, RUINS, OBJECTIVE, SURVIVEUNTIL, NONE }
        public VictoryType VType { get; set; }
        /// <summary>
        /// Target count for the goal, or ALL; for SURVIVEUNTIL it is the turn to reach.
        /// </summary>
        public int Int1;
        public int Int2;
        public string String1;
        public string String2;

        /// <summary>
        /// Leaves VType as NONE, which GetProgress reports as unimplemented and treats as unmet;
        /// XmlSerializer also needs this constructor when WorkingValues loads its
        /// mVictoryConditions list.
        /// </summary>
        public VictoryCondition()
        {
            VType = VictoryType.NONE;
            VResult = GameEndType.VICTORY;
            Int1 = -1;
            Int2 = -1;
            String1 = "";
            String2 = "";
        }

        public VictoryCondition(VictoryType aVType, GameEndType aVResult, int aInt1, int aInt2 = -1, string aString1 = "",
            string aString2 = "")
        {
            VType = aVType;
            VResult = aVResult;
            Int1 = aInt1;
            Int2 = aInt2;
            String1 = aString1;
            String2 = aString2;
        }



        public static List<VictoryCondition> LoadConditionsFromScenario(string aScenarioName)
        {
            List<VictoryCondition> vL = new List<VictoryCondition>();
            // Read once here and used only for the DWELLINGS thresholds below.
            List<Square> allTownsL = Utility.Work.Board.GetAllTowns();

            // Scenario names not listed here match no case and give an empty list.
            switch (aScenarioName)
            {
                case "tutorial":
                    vL.Add(new VictoryCondition(VictoryType.CAPITALS, GameEndType.VICTORY, ALL));
                    break;
                case "easy":
                    vL.Add(new VictoryCondition(VictoryType.CAPITALS, GameEndType.VICTORY, 2));
                    // Thresholds are a share of all towns, truncated toward zero by the int cast:
                    // 23 towns times 0.6 is 13.8, so 13 dwellings are needed.
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)((double)(allTownsL.Count) * 0.6)));
                    break;
                case "normal":
                    vL.Add(new VictoryCondition(VictoryType.CAPITALS, GameEndType.VICTORY, 3));
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)((double)(allTownsL.Count) * 0.7)));
                    break;
                case "hard":
                    vL.Add(new VictoryCondition(VictoryType.CAPITALS, GameEndType.VICTORY, ALL));
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)((double)(allTownsL.Count) * 0.75)));
                    break;
                case "generator":
                    vL.Add(new VictoryCondition(VictoryType.CAPITALS, GameEndType.VICTORY, ALL));
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)((double)(allTownsL.Count) * 0.7)));
                    break;
                case "orcanomics":
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)((double)(allTownsL.Count) * 0.7)));
                    break;
                case "treasure":
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)((double)(allTownsL.Count) * 0.7)));
                    break;
                case "golden":
                    // Needs a fixed number of ruined towns rather than a share of the board.
                    vL.Add(new VictoryCondition(VictoryType.RUINS, GameEndType.VICTORY, RAIDED_COUNT));
                    break;
                case "charge":
                    // Charge mixes all three outcomes: 70% of dwellings is optional, reaching the
                    // last turn wins, and failing to hold every objective loses.
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY_OPTIONAL, (int)(allTownsL.Count * 0.7)));
                    // Stores the value mLastTurn has at load time; later changes to mLastTurn do
                    // not reach this goal.
                    vL.Add(new VictoryCondition(VictoryType.SURVIVEUNTIL, GameEndType.VICTORY, Utility.Work.mLastTurn));
                    vL.Add(new VictoryCondition(VictoryType.OBJECTIVE, GameEndType.LOSS, ALL));
                    break;
                case "allies":
                    vL.Add(new VictoryCondition(VictoryType.CAPITALS, GameEndType.VICTORY, ALL));
                    vL.Add(new VictoryCondition(VictoryType.DWELLINGS, GameEndType.VICTORY, (int)(allTownsL.Count * 0.75)));
                    break;
            }

            return vL;
        }

        /// <summary>
        /// Starts from VICTORY and lets each unmet goal overwrite the outcome, so the last unmet
        /// goal in list order decides. For charge, with dwellings short and the last turn not
        /// reached, the optional goal sets VICTORY_OPTIONAL and the survive goal then sets NONE. An
        /// unmet LOSS goal returns LOSS at once, leaving aResult with only the lines gathered
        /// before it. An empty list returns VICTORY.
        /// </summary>
        public static GameEndType GetResultProgress(Utility.Side aSide , List<VictoryCondition> aConditions,
                                                    out List<ResultLine> aResult)
        {
            aResult = new List<ResultLine>();
            GameEndType endType = GameEndType.VICTORY;
            foreach (VictoryCondition myV in aConditions)
            {
                if (myV.GetProgress(aSide, out string res) == false)
                {
                    if (myV.VResult == GameEndType.LOSS)
                    {
                        endType = GameEndType.LOSS;
                        return endType;
                    }
                    else if (myV.VResult == GameEndType.VICTORY_OPTIONAL)
                    {
                        endType = GameEndType.VICTORY_OPTIONAL;
                    }
                    else
                    {
                        endType = GameEndType.NONE;
                    }
                    // Unmet goals are listed in black and met ones in green, in the same order as
                    // aConditions.
                    aResult.Add(new ResultLine(res, Brushes.Black, ResultBox.CenterState.NONE));
                }
                else
                {
                    aResult.Add(new ResultLine(res, Brushes.Green, ResultBox.CenterState.NONE));
                }
            }

            return endType;
        }

        /// <summary>
        /// Returns true when the alliance of aSide meets this goal and sets aResult to a line such
        /// as "Alliance Dwellings: 5/13"; every path, including failures, sets aResult.
        /// </summary>
        public bool GetProgress(Utility.Side aSide, out string aResult)
        {
            Alliance myA = Utility.Work.mAlliances.GetAllianceFromSide(aSide);
            // A side with no alliance cannot meet any goal, so it reports false with an
            // explanatory line.
            if (myA == null)
            {
                aResult = "Alliance not found for side " + aSide.ToString();
                return false;
            }

            bool allSameOwner;

            List<Square> allTownsL = Utility.Work.Board.GetAllTowns();
            // allSameOwner is filled in but not read by this method.
            List<Square> allCapitalsL = Utility.Work.mAlliances.GetAllCapitals(out allSameOwner);

            switch (VType)
            {
                case VictoryType.DWELLINGS:
                    List<Square> myTownsL = Utility.Work.Board.GetAllTownsForAlliance(myA.AllNum);
                    // With ALL the target becomes the board total, so 7 of 7 towns passes.
                    if (Int1 == ALL)
                    {
                        aResult = "Alliance Dwellings: " + myTownsL.Count.ToString() + "/" + allTownsL.Count.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return myTownsL.Count >= allTownsL.Count;
                    }
                    else
                    {
                        aResult = "Alliance Dwellings: " + myTownsL.Count.ToString() + "/" + Int1.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return myTownsL.Count >= Int1;
                    }
                case VictoryType.CAPITALS:
                    List<Square> myCapitalsL = Utility.Work.mAlliances.GetAllCapitalsForAlliance(myA.AllNum);
                    if (Int1 == ALL)
                    {
                        aResult = "Alliance Capitals: " + myCapitalsL.Count.ToString() + "/" + allCapitalsL.Count.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        // The capital total fetched before the switch is read only in this branch.
                        return myCapitalsL.Count >= allCapitalsL.Count;
                    }
                    else
                    {
                        aResult = "Alliance Capitals: " + myCapitalsL.Count.ToString() + "/" + Int1.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return myCapitalsL.Count >= Int1;
                    }
                case VictoryType.RUINS:
                    // Ruins are counted over the whole board with no alliance filter, so the count
                    // is the same for every side.
                    List<Square> ruinsL = Utility.Work.Board.GetRuinedTowns();
                    if (Int1 == ALL)
                    {
                        aResult = "Ruins: " + ruinsL.Count.ToString() + "/" + allTownsL.Count.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return ruinsL.Count >= allTownsL.Count;
                    }
                    else
                    {
                        aResult = "Ruins: " + ruinsL.Count.ToString() + "/" + Int1.ToString();

                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return ruinsL.Count >= Int1;
                    }
                // Ignores ALL and passes once the current turn reaches Int1: with Int1 at 30 it is
                // unmet on turn 29 and met on turn 30.
                case VictoryType.SURVIVEUNTIL:
                    aResult = "Survive Until Turn: " + Utility.Work.mTurn.ToString() + "/" + Int1.ToString();
                    if (VResult == GameEndType.VICTORY_OPTIONAL)
                    {
                        aResult = aResult + " (Optional)";
                    }
                    return Utility.Work.mTurn >= Int1;
                case VictoryType.OBJECTIVE:
                    List<Square> allObjectivesL = Utility.Work.Board.GetAllObjectives();
                    List<Square> allianceObjectivesL = Utility.Work.Board.GetAllObjectivesForAlliance(myA.AllNum);
                    // With ALL the alliance must hold every objective on the board; holding 3 of 4
                    // fails.
                    if (Int1 == ALL)
                    {
                        aResult = "Hold Objectives: " + allianceObjectivesL.Count.ToString() + "/" + allObjectivesL.Count.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return allianceObjectivesL.Count >= allObjectivesL.Count; 
                    }
                    else
                    {
                        aResult = "Hold Objectives: " + allianceObjectivesL.Count.ToString() + "/" + Int1.ToString();
                        if (VResult == GameEndType.VICTORY_OPTIONAL)
                        {
                            aResult = aResult + " (Optional)";
                        }
                        return allianceObjectivesL.Count >= Int1;
                    }

            }

            // Reached only by a type with no case above, which here is NONE.
            aResult = "Unimplemented VType " + VType.ToString();

            return false;
        }

        /// <summary>
        /// Debug text; VResult is not included.
        /// </summary>
        public override string ToString()
        {
            return "VType=" + VType.ToString() + ", Int1=" + Int1.ToString() + ", Int2=" + Int2.ToString() +
                   ", String1="
                   + String1 + ", String2=" + String2;
        }
    }
}
