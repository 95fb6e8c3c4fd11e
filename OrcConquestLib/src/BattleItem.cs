/*
 * Records one battle fought over a single defender square: which units attack from which squares,
 * which defend, and which were ordered to retreat, kept as unit ids with square coordinates and
 * resolved against Work.Board. Setup runs through the constructors, AddAttacker and
 * AddDefendingUnit. After a combat round, ImplementLosses takes dead and retreating units off the
 * board and parks retreaters in private lists, then AdvanceAfterCombat either keeps the battle
 * going or calls EndBattle. Both paths place parked retreaters through RetreatBothSides, which
 * empties those lists, and EndBattle moves the first attacker's stack in once no defenders remain.
 * An item can also be copied, logged, and saved to or loaded from XML.
 */
using CommonLib;
using HexPathLib;
using NLog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using WpfGameLib;
using static OrcConquestLib.Utility;
using Utf8StringWriter = WpfGameLib.IdLibrary.Utf8StringWriter;
using LogDocDepth = WpfGameLib.IdLibrary.LogDocDepth;


namespace OrcConquestLib
{
    /// <summary>
    /// Unit membership is held as UnitSquare entries, each a unit id plus the square it fights
    /// from, while retreat orders keep the SpyItem object itself with a Point. The getters below
    /// therefore resolve units through Work.Board.GetUnitById, except for retreaters.
    /// </summary>
    [Serializable]
    public class BattleItem
    {
        /// <summary>
        /// Holds the full type name, OrcConquestLib.BattleItem.
        /// </summary>
        public static string CLASS_NAME = typeof(BattleItem).ToString();
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Starts with no defender square (mDefSqRC null) and empty lists; XmlSerializer also calls
        /// this constructor when FromXML rebuilds an item.
        /// </summary>
        public BattleItem()
        {
            Reset();
        }

        /// <summary>
        /// Builds an empty battle centred on the given defender square; both sides stay UNKNOWN
        /// until units are added.
        /// </summary>
        public BattleItem(MyTupleIntInt aDefSqRC)
        {
            Set(aDefSqRC);
        }

        /// <summary>
        /// Copies another item through Set, giving new lists that share their elements with aItem.
        /// </summary>
        public BattleItem(BattleItem aItem)
        {
            Set(aItem);
        }


        /// <summary>
        /// Called after ImplementLosses for a round; returns false when another round should be
        /// fought and true once EndBattle has run.
        /// </summary>
        public bool AdvanceAfterCombat(int round)
        {
            // These lists are built before the retreaters are removed below, and the later
            // RemoveUnit calls do not change them.
            List<SpyItem> atk = GetUnits(RequestType.ATTACKER);
            List<SpyItem> def = GetUnits(RequestType.DEFENDER);
            /* Remove retreaters from both of these lists. Leaving the lossers
             * for implementation after battle. */
            foreach (SpyItem si in mDefRetreatUnits.Select(x => x.Item2))
            {
                // RemoveUnit drops only the first UnitSquare it finds for the id, checking the
                // defender list before the attacker list.
                RemoveUnit(si.IdValue);
            }
            foreach (SpyItem si in mAtkRetreatUnits.Select(x => x.Item2))
            {
                RemoveUnit(si.IdValue);
            }

            /* Return result of battle.
             *  1) If both sides still have units and the rounds are not
             *     exhausted, more combat; retreaters are placed.
             *  2) Otherwise, the battle is over, retreaters are placed,
             *     and a winning attacker moves in.
             */

            bool pred = PredictAttack();
            // From round 3 on, an attack that is not predicted to win stops the battle. Example:
            // in round 3, attack power 10 against defence 12 makes roundOut true, so the battle
            // ends even with units on both sides; with attack power 13 the rounds continue while
            // both sides have units.
            bool roundOut = (round >= 3 && !pred);
            if (atk.Count > 0 && def.Count > 0 && !roundOut)
            {
                // Retreaters queued this round are placed now, so the next round starts with them
                // already moved or removed.
                RetreatBothSides();
                return false;
            }
            else
            {
                EndBattle(); // true
                return true;
            }
        }

        /// <summary>
        /// Order matters: experience is granted first because RetreatBothSides clears both retreat
        /// lists, and AddBattleExperience counts retreaters from those lists.
        /// </summary>
        public void EndBattle()
        {
            /* Implement last elements of battle... */
            AddBattleExperience();
            /* Use the RetreatBothSides method since it has functionality
             * built in to force off squares for the defenders. Messages
             * are only shown unless we are computer vs computer. */
            RetreatBothSides();

            // Winning needs an empty defender list and at least one attacker entry. Even then the
            // attackers stay put when the defender square's SideOnly is not UNKNOWN and differs
            // from AttackerSide.
            bool win = DetermineIfAttackerWon();
            Square sq = Work.Board.GetByRc(mDefSqRC);
            bool block = sq.SideOnly != Utility.Side.UNKNOWN && sq.SideOnly != AttackerSide;
            if (win && !block)
            {
                MoveAttackersIn();
            }
        }

        /// <summary>
        /// Adds 5 experience to every unit still in the attacker or defender lists and to every
        /// parked retreater; a unit present in more than one of those lists gets 5 per appearance.
        /// </summary>
        private void AddBattleExperience()
        {
            List<SpyItem> all = GetUnits(RequestType.ALL_INCLUDE_RETREAT);
            int increment = 5;
            foreach (SpyItem si in all)
            {
                si.ExpPoints += increment;
            }
        }

        /// <summary>
        /// Each call appends an entry without checking for a duplicate id and overwrites
        /// DefenderSide, so the last unit added sets the defending side.
        /// </summary>
        public void AddDefendingUnit(int aUnitId, Utility.Side aSide, MyTupleIntInt aDefSqRc)
        {
            UnitSquare us = new UnitSquare(aDefSqRc, aUnitId, UnitSquare.UStatus.NORMAL);
            DefenderUnitSquares.Add(us);
            DefenderSide = aSide;
        }

        /* The retreaters are listed as a point the spy is on. */

        /* Called to store battle decision for later implementation. This merely
         * stores the units for later consultation.
         * atkLossUnits - Attacking units from Rc are designated Defeated.
         * atkRetreatUnits - Attacking units at Rc are designated Retreating.
         * defLossUnits - Defending units that were knocked off the board.
         * defRetreatUnits - Defending units are pushed to Rc spot retreating. */
        public void ImplementLosses(
            List<Tuple<Point, SpyItem>> atkLossUnits,
            List<Tuple<Point, SpyItem>> atkRetreatUnits,
            List<Tuple<Point, SpyItem>> defLossUnits,
            List<Tuple<Point, SpyItem>> defRetreatUnits)
        {
            // Remove all elimiated units from squares.
            foreach (Tuple<Point, SpyItem> tup in atkLossUnits)
            {
                // Point Y is the row and X the column, and a point with no square is skipped.
                // Losses are only taken off board squares here; the UnitSquare lists keep their
                // entries.
                Square sq = Work.Board.GetSquare(tup.Item1.Y, tup.Item1.X);
                if (sq == null) continue;
                sq.Spies.Remove(tup.Item2);
            }
            foreach (Tuple<Point, SpyItem> tup in defLossUnits)
            {
                Square sq = Work.Board.GetSquare(tup.Item1.Y, tup.Item1.X);
                if (sq == null) continue;
                sq.Spies.Remove(tup.Item2);
            }
            // Remove all retreating units from squares and add to retreat lists.
            // Retreating spies should be removed from their declared squares.
            foreach (Tuple<Point, SpyItem> tup in atkRetreatUnits)
            {
                // The tuple is queued before the square lookup, so a retreater whose point has no
                // square is still queued; RetreatAttackers then skips it the same way.
                mAtkRetreatUnits.Add(tup);
                Square sq = Work.Board.GetSquare(tup.Item1.Y, tup.Item1.X);
                if (sq == null) continue;
                sq.Spies.Remove(tup.Item2);
            }
            foreach (Tuple<Point, SpyItem> tup in defRetreatUnits)
            {
                // For defenders the point is used only for this removal; RetreatDefenders chooses
                // the new square afresh around the defender square.
                mDefRetreatUnits.Add(tup);
                Square sq = Work.Board.GetSquare(tup.Item1.Y, tup.Item1.X);
                if (sq == null) continue;
                sq.Spies.Remove(tup.Item2);
            }
        }

        private bool DetermineIfAttackerWon()
        {
            List<Square> atkSquares = GetSquares(RequestType.FIRST_ATTACKER);
            // GetSquares returns null for FIRST_ATTACKER only when there are no attacker entries,
            // so this test means at least one attacker entry remains.
            bool attackerWon = (DefenderUnitSquares.Count <= 0 && atkSquares != null);
            /* No defenders remain, so retreaters are left alone. */
            return attackerWon;
        }

        /// <summary>
        /// Returns false and changes nothing when the unit is already an attacker. Otherwise it
        /// records the square once in mAttackerSquares and sets AttackerSide from the unit, so the
        /// last unit added decides the side.
        /// </summary>
        public bool AddAttacker(SpyItem aSi, MyTupleIntInt aAtkSqRC)
        {
            if (AttackerUnitSquares.Find(x => x.UnitId == aSi.IdValue) != null) { return false; }
            if (mAttackerSquares.Find(x => x.SameCoordinate(aAtkSqRC)) == null)
            {
                mAttackerSquares.Add(aAtkSqRC);
            }
            UnitSquare us = new UnitSquare(aAtkSqRC, aSi.IdValue, UnitSquare.UStatus.NORMAL);
            AttackerUnitSquares.Add(us);
            AttackerSide = aSi.SideValue;
            return true;
        }

        /// <summary>
        /// True only when neither side's player is HUMAN; RetreatBothSides uses this to hide
        /// retreat messages.
        /// </summary>
        public bool IsComputerVsComputer()
        {
            PlayerItem p = Work.mAlliances.GetPlayerFromSide(AttackerSide);
            PlayerItem d = Work.mAlliances.GetPlayerFromSide(DefenderSide);
            bool computers = (p.Ai != PlayerItem.AiType.HUMAN && d.Ai != PlayerItem.AiType.HUMAN);
            return computers;
        }

        /// <summary>
        /// Searches the defenders, the attackers, then the two retreat UnitSquare lists, removing
        /// only the first matching entry and stopping at the first hit. Returns false when the id
        /// is in none of them; the tuple retreat lists are not touched.
        /// </summary>
        public bool RemoveUnit(int aId)
        {
            UnitSquare us = DefenderUnitSquares.Find(x => x.UnitId == aId);
            if (us != null)
            {
                DefenderUnitSquares.Remove(us);
                return true;
            }
            us = AttackerUnitSquares.Find(x => x.UnitId == aId);
            if (us != null)
            {
                AttackerUnitSquares.Remove(us);
                return true;
            }
            us = RetreatDefenderUnitSquares.Find(x => x.UnitId == aId);
            if (us != null)
            {
                RetreatDefenderUnitSquares.Remove(us);
                return true;
            }
            us = RetreatAttackerUnitSquares.Find(x => x.UnitId == aId);
            if (us != null)
            {
                RetreatAttackerUnitSquares.Remove(us);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ALL and ALL_INCLUDE_RETREAT fall into the default branch of every getter except
        /// GetUnits, where ALL_INCLUDE_RETREAT also returns the parked retreaters. GetUnitsFromRc
        /// has no FIRST_ATTACKER case, so it handles that value in its default branch as well.
        /// </summary>
        public enum RequestType
        { ATTACKER, DEFENDER, FIRST_ATTACKER, ALL_INCLUDE_RETREAT, ALL };

        /*       Hexes         */

        /* Different types of list getters. */
        public List<MyTupleIntInt> GetRcs(RequestType aType)
        {
            // The default branch lists the defender square first, then the attacker squares; after
            // Reset, mDefSqRC is null and is added as null.
            List<MyTupleIntInt> rcs = new List<MyTupleIntInt>();

            switch (aType)
            {
                case RequestType.ATTACKER:
                    foreach (MyTupleIntInt sq in mAttackerSquares)
                    {
                        rcs.Add(sq);
                    }
                    break;
                case RequestType.DEFENDER:
                    rcs.Add(mDefSqRC);
                    break;
                case RequestType.FIRST_ATTACKER:
                    // FIRST_ATTACKER means the square of the earliest attacker entry; with no
                    // attackers it returns null rather than an empty list, and callers must check
                    // for this.
                    if (AttackerUnitSquares.Count < 1) { return null; }
                    rcs.Add(AttackerUnitSquares[0].SqRc);
                    break;
                default:
                    rcs.Add(mDefSqRC);
                    foreach (MyTupleIntInt sq in mAttackerSquares)
                    {
                        rcs.Add(sq);
                    }
                    break;
            }

            return rcs;
        }

        /* Different types of list getters. */
        public List<Square> GetSquares(RequestType aType)
        {
            List<Square> squares = new List<Square>();

            switch (aType)
            {
                case RequestType.ATTACKER:
                    foreach (MyTupleIntInt sq in mAttackerSquares)
                    {
                        // Each coordinate is resolved through Work.Board.GetByRc, and the list
                        // holds whatever that returns, with no null filtering.
                        squares.Add(Work.Board.GetByRc(sq));
                    }
                    break;
                case RequestType.DEFENDER:
                    squares.Add(Work.Board.GetByRc(mDefSqRC));
                    break;
                case RequestType.FIRST_ATTACKER:
                    if (AttackerUnitSquares.Count < 1) { return null; }
                    squares.Add(Work.Board.GetByRc(AttackerUnitSquares[0].SqRc));
                    break;
                default:
                    squares.Add(Work.Board.GetByRc(mDefSqRC));
                    foreach (MyTupleIntInt sq in mAttackerSquares)
                    {
                        squares.Add(Work.Board.GetByRc(sq));
                    }
                    break;
            }

            return squares;
        }

        /* Different types of list getters. */
        public List<SpyItem> GetUnits(RequestType aType)
        {
            // Ids are resolved through Work.Board.GetUnitById and those that resolve to null are
            // left out, so the result can be shorter than the UnitSquare lists.
            List<SpyItem> spies = new List<SpyItem>();

            switch (aType)
            {
                case RequestType.ATTACKER:
                    foreach (UnitSquare us in AttackerUnitSquares)
                    {
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    break;
                case RequestType.DEFENDER:
                    foreach (UnitSquare us in DefenderUnitSquares)
                    {
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    break;
                case RequestType.FIRST_ATTACKER:
                    if (AttackerUnitSquares.Count < 1) { return null; }
                    // Returns every attacker standing on the same square as the first attacker
                    // entry. Example: A at (2,3), B at (2,4) and C at (2,3) yield A and C.
                    MyTupleIntInt rc = AttackerUnitSquares[0].SqRc;
                    foreach (UnitSquare us in AttackerUnitSquares)
                    {
                        if (!rc.SameCoordinate(us.SqRc)) { continue; }
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    break;
                case RequestType.ALL_INCLUDE_RETREAT:
                    foreach (UnitSquare us in DefenderUnitSquares)
                    {
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    foreach (UnitSquare us in AttackerUnitSquares)
                    {
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    // Retreaters come straight from the stored tuples rather than through a board
                    // lookup.
                    foreach (Tuple<Point, SpyItem> tup in mAtkRetreatUnits)
                    {
                        SpyItem si = tup.Item2;
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    foreach (Tuple<Point, SpyItem> tup in mDefRetreatUnits)
                    {
                        SpyItem si = tup.Item2;
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    break;
                default:
                    foreach (UnitSquare us in DefenderUnitSquares)
                    {
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    foreach (UnitSquare us in AttackerUnitSquares)
                    {
                        SpyItem si = Work.Board.GetUnitById(us.UnitId);
                        if (si != null)
                        {
                            spies.Add(si);
                        }
                    }
                    break;
            }

            return spies;
        }

        /* Different types of list getters. */
        public List<UnitSquare> GetUnitSquares(RequestType aType)
        {
            // Unlike GetUnits, FIRST_ATTACKER here returns just the first attacker entry, not
            // every entry on its square. The result holds the same UnitSquare objects as the
            // fields.
            List<UnitSquare> squares = new List<UnitSquare>();

            switch (aType)
            {
                case RequestType.ATTACKER:
                    squares.AddRange(AttackerUnitSquares);
                    break;
                case RequestType.DEFENDER:
                    squares.AddRange(DefenderUnitSquares);
                    break;
                case RequestType.FIRST_ATTACKER:
                    if (AttackerUnitSquares.Count < 1) { return null; }
                    squares.Add(AttackerUnitSquares[0]);
                    break;
                default:
                    squares.AddRange(DefenderUnitSquares);
                    squares.AddRange(AttackerUnitSquares);
                    break;
            }

            return squares;
        }

        /// <summary>
        /// Unlike GetUnits, an id the board cannot resolve adds a null here. FIRST_ATTACKER falls
        /// to the default branch and returns both defenders and attackers on aRc.
        /// </summary>
        private List<SpyItem> GetUnitsFromRc(RequestType aType, MyTupleIntInt aRc)
        {
            List<SpyItem> spies = new List<SpyItem>();

            switch (aType)
            {
                case RequestType.ATTACKER:
                    foreach (UnitSquare us in AttackerUnitSquares)
                    {
                        if (!us.SqRc.SameCoordinate(aRc)) { continue; }
                        spies.Add(Work.Board.GetUnitById(us.UnitId));
                    }
                    break;
                case RequestType.DEFENDER:
                    foreach (UnitSquare us in DefenderUnitSquares)
                    {
                        if (!us.SqRc.SameCoordinate(aRc)) { continue; }
                        spies.Add(Work.Board.GetUnitById(us.UnitId));
                    }
                    break;
                default:
                    foreach (UnitSquare us in DefenderUnitSquares)
                    {
                        if (!us.SqRc.SameCoordinate(aRc)) { continue; }
                        spies.Add(Work.Board.GetUnitById(us.UnitId));
                    }
                    foreach (UnitSquare us in AttackerUnitSquares)
                    {
                        if (!us.SqRc.SameCoordinate(aRc)) { continue; }
                        spies.Add(Work.Board.GetUnitById(us.UnitId));
                    }
                    break;
            }

            return spies;
        }

        /// <summary>
        /// Removes every entry with the id but leaves its square in mAttackerSquares, so
        /// HasAttackerSquare and GetRcs(ATTACKER) still report that square.
        /// </summary>
        public bool RemoveAttacker(int aUnitId)
        {
            if (AttackerUnitSquares.Find(x => x.UnitId == aUnitId) == null)
            {
                return false;
            }
            AttackerUnitSquares.RemoveAll(x => x.UnitId == aUnitId);
            return true;
        }

        /* Different types of list getters. */
        public List<int> GetUnitIds(RequestType aType)
        {
            // Ids come from the UnitSquare lists without a board lookup, so they can include units
            // that GetUnits leaves out; FIRST_ATTACKER again returns null when there are no
            // attackers.
            List<int> si = new List<int>();

            switch (aType)
            {
                case RequestType.ATTACKER:
                    si.AddRange(AttackerUnitSquares.Select(x => x.UnitId).ToList());
                    break;
                case RequestType.DEFENDER:
                    si.AddRange(DefenderUnitSquares.Select(x => x.UnitId).ToList());
                    break;
                case RequestType.FIRST_ATTACKER:
                    if (AttackerUnitSquares.Count < 1) { return null; }
                    si.Add(AttackerUnitSquares[0].UnitId);
                    break;
                default:
                    si.AddRange(DefenderUnitSquares.Select(x => x.UnitId).ToList());
                    si.AddRange(AttackerUnitSquares.Select(x => x.UnitId).ToList());
                    break;
            }

            return si;
        }

        /// <summary>
        /// True for the defender square or any recorded attacker square; mDefSqRC is dereferenced
        /// here, so it must be set.
        /// </summary>
        internal bool HasSquare(MyTupleIntInt aSqRc)
        {
            if (mDefSqRC.SameCoordinate(aSqRc)) { return true; }
            if (mAttackerSquares.Find(x => x.SameCoordinate(aSqRc)) != null) { return true; }
            return false;
        }

        internal bool HasDefenderSquare(MyTupleIntInt aSqRC)
        {
            // Matches a defender unit's square first, then falls back to mDefSqRC itself.
            MyTupleIntInt rc = DefenderUnitSquares.Find(x => x.SqRc.SameCoordinate(aSqRC))?.SqRc;
            if (rc == null && aSqRC.SameCoordinate(mDefSqRC)) { rc = mDefSqRC; }
            return (rc != null);
        }

        internal bool HasAttackerSquare(MyTupleIntInt aSqRC)
        {
            // Checks only the recorded attacker squares, which are not pruned when attackers are
            // removed.
            MyTupleIntInt rc = mAttackerSquares.Find(x => x.SameCoordinate(aSqRC));
            return (rc != null);
        }

        public bool HasAttackerId(int aId)
        {
            MyTupleIntInt rc = AttackerUnitSquares.Find(x => x.UnitId == aId)?.SqRc;
            return (rc != null);
        }
        public bool HasDefenderId(int aId)
        {
            MyTupleIntInt rc = DefenderUnitSquares.Find(x => x.UnitId == aId)?.SqRc;
            return (rc != null);
        }
        public bool HasUnitId(int aId)
        {
            // Looks only at the four UnitSquare lists; retreaters held only in the private tuple
            // lists are not found.
            if (HasAttackerId(aId) || HasDefenderId(aId)) return true;
            if (RetreatDefenderUnitSquares.Find(x => x.UnitId == aId) != null) return true;
            if (RetreatAttackerUnitSquares.Find(x => x.UnitId == aId) != null) return true;
            return false;
        }

        /// <summary>
        /// Reached only from EndBattle after a win, when the defender list is empty, so
        /// GetUnitsFromRc's default branch yields just the attackers on the first attacker square.
        /// Units attacking from other squares stay where they are.
        /// </summary>
        private void MoveAttackersIn()
        {
            List<MyTupleIntInt> rcs = GetRcs(RequestType.FIRST_ATTACKER);
            if (rcs == null || rcs.Count == 0) { return; }
            Square sqA = Work.Board.GetByRc(rcs[0]);
            Square sqD = Work.Board.GetByRc(mDefSqRC);

            List<SpyItem> moveInA = GetUnitsFromRc(RequestType.FIRST_ATTACKER, rcs[0]);
            sqD.Owner = AttackerSide;
            // Transfer all first attacker units to the attack square.
            sqD.Spies.TransferFrom(sqA.Spies, moveInA);

            // Take town, shoot level down, and kill troops.
            if (sqD.IsDwelling() && !sqD.IsRuins())
            {
                string msg;
                // DamageTown reports through msg, which is shown as a warning when not null; the
                // town then passes to the attacker and its build queue is emptied. Ruins are left
                // unchanged.
                sqD.Town.DamageTown(AttackerSide, out msg);
                sqD.Town.Owner = AttackerSide;
                sqD.Town.ClearBuildQueue();
                if (msg != null)
                {
                    ResultBox.ShowWarning(msg);
                }
            }
        }

        private void RetreatBothSides()
        {
            // The flag only controls whether RetreatDefenders shows its message boxes; defenders
            // are moved or removed either way.
            bool forceRetreat = !IsComputerVsComputer();
            RetreatAttackers();
            RetreatDefenders(forceRetreat);
        }

        /* This uses the retreat detail list where a Tuple<Rc,SpyItem> list is saved. */
        private void RetreatAttackers()
        {
            // Each attacker retreater is added back to the square at its recorded point; when that
            // square is missing the unit is skipped and ends up on no square.
            foreach (Tuple<Point, SpyItem> tup in mAtkRetreatUnits)
            {
                // Point Y is row, X is Col.
                Square curSq = Work.Board.GetSquare(tup.Item1.Y, tup.Item1.X);
                if (curSq == null) continue;
                curSq.Spies.TheListValue.Add(tup.Item2);
            }
            // Clearing means each retreater is placed once, even though AdvanceAfterCombat and
            // EndBattle both call RetreatBothSides.
            mAtkRetreatUnits.Clear();
        }

        /* This uses the retreat detail list where a Tuple<Rc,SpyItem> list is saved. */
        private void RetreatDefenders(bool aShowMessage)
        {
            // Units of side OTHER are always shattered and never placed; other units go to a
            // random retreat square, or surrender when none exists. Both kinds of removal act on
            // the defender square.
            int shattered = 0;
            int surrender = 0;
            Square curSq = GetDefenderSquare();
            foreach (Tuple<Point, SpyItem> tup in mDefRetreatUnits)
            {
                Square retSq = GetRetreatSquare(tup.Item2);
                if (tup.Item2.SideValue == Utility.Side.OTHER)
                {
                    // Shatter the unit, don't give it anywhere to go.
                    curSq.Spies.Remove(tup.Item2);
                    shattered++;
                }
                else if (retSq != null)
                {
                    // Give it somewhere to retreat to.
                    retSq.Spies.TheListValue.Add(tup.Item2);
                }
                else
                {
                    // Remove it, since it could not go anywhere.
                    curSq.Spies.Remove(tup.Item2);
                    surrender++;
                }
            }
            mDefRetreatUnits.Clear();
            // The shattered message takes precedence: with 2 shattered and 1 surrendered, only the
            // shattered message with count 2 is shown and the surrender message is skipped.
            if (shattered > 0)
            {
                if (aShowMessage)
                {
                    ResultBox.Show("Shattered", shattered + " defender(s) shattered and flee.");
                }
                return;
            }
            if (surrender > 0)
            {
                if (aShowMessage)
                {
                    ResultBox.Show("Surrender", surrender + " defender(s) could not retreat and surrendered.");
                }
            }
        }

        private Square GetDefenderSquare()
        {
            return Work.Board.GetByRc(mDefSqRC);
        }

        private Square GetRetreatSquare(SpyItem item2)
        {
            // Candidates are the valid squares within distance 1 of the defender square, filtered
            // against the retreating unit's own side, so different units can get different
            // answers.
            var retreatSquares = Work.Board.GetAllValidSquaresWithinDistance(mDefSqRC.Item1, mDefSqRC.Item2, 1, false, false);
            // Eliminate all weird blockers and remove them.
            for (var ii = retreatSquares.Count - 1; ii >= 0; ii--)
            {
                Square curSq = retreatSquares[ii];
                if (curSq.IsWater())
                {
                    /* No retreating onto water. */
                    retreatSquares.RemoveAt(ii);
                    continue;
                }
                if (Work.Board.AttacksThisTurnL.GetBySquare(curSq.ToSqRc()) != null)
                {
                    /* Already in an attacking square. */
                    retreatSquares.RemoveAt(ii);
                    continue;
                }
                if (curSq.HasEnemyForce(item2.SideValue))
                {
                    /* Retreaters cannot move onto a square held by an enemy force. */
                    retreatSquares.RemoveAt(ii);
                    continue;
                }
            }

            if (retreatSquares.Count < 1) { return null; }
            // One remaining square is picked at random through Utility.rnd, so retreaters can
            // scatter to different squares; null means there is nowhere to go.
            return retreatSquares[Utility.rnd.Next(retreatSquares.Count)];
        }

        public bool IsAttackerFlanking(SpyItem si)
        {
            // The FIRST_ATTACKER list holds only the first attacker entry, so every other attacker
            // counts as flanking, even one on the same square. With no attackers the list is null
            // and the call throws NullReferenceException.
            return (GetUnitSquares(RequestType.FIRST_ATTACKER).Find(x => x.UnitId == si.IdValue) == null);
        }

        /// <summary>
        /// Each resolvable defender adds its power plus 1, and the attackers must strictly exceed
        /// that total. Example: defenders of power 3 and 4 give 9, attackers of power 5 and 4 also
        /// give 9, and 9 &gt; 9 is false, so ties go to the defender.
        /// </summary>
        public bool PredictAttack()
        {
            int atkPow = 0;
            int defPow = 0;
            foreach (UnitSquare us in DefenderUnitSquares)
            {
                SpyItem def = Work.Board.GetUnitById(us.UnitId);
                if (def != null)
                {
                    defPow += def.GetCombatPower() + 1; // 1 just like forts/cities
                }
            }
            foreach (UnitSquare us in AttackerUnitSquares)
            {
                SpyItem atk = Work.Board.GetUnitById(us.UnitId);
                if (atk != null)
                {
                    atkPow += atk.GetCombatPower();
                }
            }
            if (atkPow > defPow)
            {
                return true;
            }
            return false;
        }

        //************ Accessors *************

        public int IdValue { get; set; }

        //************ Attributes ************

        public Utility.Side DefenderSide { get; set; }

        /// <summary>
        /// Holds queued attacker retreaters with the point they return to (Y row, X column). Being
        /// private, these two lists are skipped by XmlSerializer, so an item loaded through FromXML
        /// starts with them empty.
        /// </summary>
        private List<Tuple<Point, SpyItem>> mAtkRetreatUnits;

        /// <summary>
        /// Holds queued defender retreaters; the point records where each was removed from, while
        /// RetreatDefenders chooses the destination.
        /// </summary>
        private List<Tuple<Point, SpyItem>> mDefRetreatUnits;

        /// <summary>
        /// Holds the square being fought over. It is null after Reset or the parameterless
        /// constructor until Set(rc) or a copy supplies one.
        /// </summary>
        public MyTupleIntInt mDefSqRC;
        /// <summary>
        /// Lists the squares attackers fight from, each recorded once by AddAttacker.
        /// </summary>
        public List<MyTupleIntInt> mAttackerSquares;

        public Utility.Side AttackerSide { get; set; }

        /// <summary>
        /// Entry order matters: the first attacker entry defines FIRST_ATTACKER in every getter and
        /// decides which stack moves in after a win.
        /// </summary>
        public List<UnitSquare> AttackerUnitSquares { get; set; }
        public List<UnitSquare> DefenderUnitSquares { get; set; }
        public List<UnitSquare> RetreatAttackerUnitSquares { get; set; }
        public List<UnitSquare> RetreatDefenderUnitSquares { get; set; }

        //********* for building battles *********

        public void Reset()
        {
            // Reset and Set(rc) differ only in the defender square, which Reset leaves null.
            IdValue = -1;
            mDefSqRC = null;
            mAttackerSquares = new List<MyTupleIntInt>();
            AttackerSide = Utility.Side.UNKNOWN;
            DefenderSide = Utility.Side.UNKNOWN;
            AttackerUnitSquares = new List<UnitSquare>();
            DefenderUnitSquares = new List<UnitSquare>();
            RetreatAttackerUnitSquares = new List<UnitSquare>();
            RetreatDefenderUnitSquares = new List<UnitSquare>();
            mAtkRetreatUnits = new List<Tuple<Point, SpyItem>>();
            mDefRetreatUnits = new List<Tuple<Point, SpyItem>>();
        }

        public void Set(MyTupleIntInt aDefSqRC)
        {
            IdValue = -1;
            mDefSqRC = aDefSqRC;
            mAttackerSquares = new List<MyTupleIntInt>();
            AttackerSide = Utility.Side.UNKNOWN;
            DefenderSide = Utility.Side.UNKNOWN;
            mAtkRetreatUnits = new List<Tuple<Point, SpyItem>>();
            mDefRetreatUnits = new List<Tuple<Point, SpyItem>>();
            AttackerUnitSquares = new List<UnitSquare>();
            DefenderUnitSquares = new List<UnitSquare>();
            RetreatAttackerUnitSquares = new List<UnitSquare>();
            RetreatDefenderUnitSquares = new List<UnitSquare>();
        }

        public void Set(BattleItem aFrom)
        {
            // New lists are made and filled from aFrom, with null source lists treated as empty.
            // The elements and mDefSqRC are shared with aFrom rather than copied, and aFrom must
            // not be null.
            AttackerUnitSquares = new List<UnitSquare>();
            if (aFrom.AttackerUnitSquares != null)
                AttackerUnitSquares.AddRange(aFrom.AttackerUnitSquares);
            DefenderUnitSquares = new List<UnitSquare>();
            if (aFrom.DefenderUnitSquares != null)
                DefenderUnitSquares.AddRange(aFrom.DefenderUnitSquares);
            RetreatAttackerUnitSquares = new List<UnitSquare>();
            if (aFrom.RetreatAttackerUnitSquares != null)
                RetreatAttackerUnitSquares.AddRange(aFrom.RetreatAttackerUnitSquares);
            RetreatDefenderUnitSquares = new List<UnitSquare>();
            if (aFrom.RetreatDefenderUnitSquares != null)
                RetreatDefenderUnitSquares.AddRange(aFrom.RetreatDefenderUnitSquares);
            IdValue = aFrom.IdValue;
            AttackerSide = aFrom.AttackerSide;
            DefenderSide = aFrom.DefenderSide;
            mDefSqRC = aFrom.mDefSqRC;
            mAttackerSquares = new List<MyTupleIntInt>();
            if (aFrom.mAttackerSquares != null)
                mAttackerSquares.AddRange(aFrom.mAttackerSquares);
            mAtkRetreatUnits = new List<Tuple<Point, SpyItem>>();
            if (aFrom.mAtkRetreatUnits != null)
                mAtkRetreatUnits.AddRange(aFrom.mAtkRetreatUnits);
            mDefRetreatUnits = new List<Tuple<Point, SpyItem>>();
            if (aFrom.mDefRetreatUnits != null)
                mDefRetreatUnits.AddRange(aFrom.mDefRetreatUnits);
        }

        //****************** To String & Logit *******************

        public static string ToStringP(BattleItem aValue)
        {
            // Lets callers log an item that may be null without checking it first.
            if (aValue == null) return "null";
            return aValue.ToString();
        }

        public override string ToString()
        {
            // Gives counts, not contents, of the UnitSquare lists; DefenderSide and the retreat
            // tuples are not included.
            return (
                "IdValue="+IdValue+
                "AtkSide=" + AttackerSide + ", "
                + "AtkUnitSq=" + (AttackerUnitSquares != null ? AttackerUnitSquares.Count.ToString() : "null") + ", "
                + "DefUnitSq=" + (DefenderUnitSquares != null ? DefenderUnitSquares.Count.ToString() : "null") + ", "
                + "RetAtkUnitSq=" + (RetreatAttackerUnitSquares != null ? RetreatAttackerUnitSquares.Count.ToString() : "null") + ", "
                + "RetDefUnitSq=" + (RetreatDefenderUnitSquares != null ? RetreatDefenderUnitSquares.Count.ToString() : "null") + ", "
                + "mDefSqRC=" + (mDefSqRC?.ToString()));
        }

        public void Logit(LogLevel aLevel, string aIndent, string aHeader, LogDocDepth aDepth)
        {
            string info = LogitDetailToString(aLevel, aIndent, aHeader, aDepth);
            logger.Log(aLevel, info);
        }

        public string LogitDetailToString(LogLevel aLevel, string aIndent,
            string aHeader, LogDocDepth aDepth)
        {
            // Returns an empty string when aLevel is below what the logger writes, so no text is
            // built.
            if (!IdLibrary.WithinLoggerLevel(logger, aLevel))
                return "";
            StringBuilder sb = new StringBuilder();
            // INLINE gives a single line; every other depth gives the same three-line block, with
            // the depth named only in the header.
            if (aDepth == LogDocDepth.INLINE)
            {
                sb.Append(aIndent + aHeader + " " + ToString());
                return sb.ToString();
            }
            sb.AppendLine(aIndent + aHeader + " BattleItem (" + aDepth.ToString() + "):");
            sb.AppendLine(aIndent + "    " + ToString());
            sb.AppendLine(aIndent + "    End of BattleItem");
            return sb.ToString();
        }

        /*********    XML   *********/

        public string ToXML()
        {
            try
            {
                // XmlSerializer writes only public properties and fields; any failure is logged,
                // then rethrown wrapped with the method name.
                var serializer = new XmlSerializer(typeof(BattleItem));
                using (StringWriter textWriter = new Utf8StringWriter())
                {
                    serializer.Serialize(textWriter, this);
                    return textWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error("ToXML: Exception '" + ex + "'");
                throw new Exception("ToXML", ex);
            }
        }

        public BattleItem FromXML(string xml)
        {
            // Returns a new item and leaves this one unchanged; null or empty text gives null
            // instead of throwing.
            BattleItem item = null;
            if (xml != null && xml.Length > 0)
            {
                try
                {
                    var serializer = new XmlSerializer(typeof(BattleItem));
                    item = (BattleItem)serializer.Deserialize(new StringReader(xml));
                }
                catch (Exception ex)
                {
                    logger.Error("FromXML: Got exception '" + ex + "'");
                    throw new Exception("FromXML", ex);
                }
            }
            return item;
        }

        public bool WriteFile(string fileName)
        {
            try
            {
                // Any failure, including one thrown by ToXML, is logged at Info level and reported
                // as false.
                var sw = new StreamWriter(fileName);
                sw.Write(ToXML());
                sw.Close();
            }
            catch (Exception ex)
            {
                logger.Info("WriteFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }

        public bool ReadFile(string fileName)
        {
            try
            {
                // On success this item takes on the file's values. An empty file makes FromXML
                // return null, Set(null) then throws, and ReadFile returns false.
                var sr = new StreamReader(fileName);
                string contents = sr.ReadToEnd();
                sr.Close();
                var item = FromXML(contents);
                Set(item);
            }
            catch (Exception ex)
            {
                logger.Info("ReadFile: Got exception '" + ex + "'");
                return false;
            }
            return true;
        }

        //********* tests *********

        public static bool Tester()
        {
            // Builds items with all three constructors (BuildSample(1), then a copy of it) and
            // logs them at SHORT and INLINE depth, returning false at the first exception. It
            // checks only that nothing throws.
            logger.Info("");

            /********  Test constructors  ********/
            logger.Info("Tester:1:");
            BattleItem fi1, fi2;
            try
            {
                fi1 = new BattleItem();
                fi2 = BuildSample(1);
                fi1 = new BattleItem(fi2);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Constructor test got ex: " + ex);
                return false;
            }

            try
            {
                logger.Info("Tester: ToStringP(fi2)=[" + ToStringP(fi2) + "]");

                /* Test ToString, Logit for different depths. */
                logger.Info("");
                fi2.Logit(NLog.LogLevel.Info, "",
                    "Tester: Logit without indent:",
                    LogDocDepth.SHORT);
                fi1.Logit(NLog.LogLevel.Info, "   ",
                    "Tester: Logit with indent:",
                    LogDocDepth.INLINE);
            }
            catch (Exception ex)
            {
                logger.Error("Tester: Logit test got ex: " + ex);
                return false;
            }

            logger.Info("Tester: tests completed successfully");
            return true;
        }

        public static BattleItem BuildSample(int aValue)
        {
            logger.Info("BuildSample: aValue='" + aValue + "'");
            BattleItem rv;
            // Values 1 to 3 give a battle over square (aValue, 1) with no units; any other value
            // gives an empty item with no defender square.
            if (aValue == 1)
            {
                rv = new BattleItem(new MyTupleIntInt(1, 1));
            }
            else if (aValue == 2)
            {
                rv = new BattleItem(new MyTupleIntInt(2, 1));
            }
            else if (aValue == 3)
            {
                rv = new BattleItem(new MyTupleIntInt(3, 1));
            }
            else
            {
                rv = new BattleItem();
            }
            return rv;

        }

        public bool UpdateSample()
        {
            // Sets only IdValue, to 5, and returns true.
            logger.Info("UpdateSample:1: mName = bbb");
            IdValue = 5;
            return true;
        }

    }
}
