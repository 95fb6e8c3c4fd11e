/*
 * Describes one player slot's setup: a key, an AI type, an amount, a corner and a starting
 * experience level. It can start from defaults, take explicit values, or copy another instance
 * field by field. CopyList builds a deep copy of a whole list.
 */
using System;
using System.Collections.Generic;

namespace OrcConquestLib
{
	public class PlayerPosition
	{
		public string Key { get; set; }
		public PlayerItem.AiType Ai { get; set; }
		public int DwAmt { get; set; }
		public Utility.CornerType Corner { get; set; }
		public int StartingExpLevel { get; set; }

		public PlayerPosition() { Reset(); }

		public PlayerPosition( string aKey, PlayerItem.AiType aAiType, int aDwAmt,
			Utility.CornerType aCorner, int aStartingExpLevel )
		{
			Set( aKey, aAiType, aDwAmt, aCorner, aStartingExpLevel );
		}

		public PlayerPosition( PlayerPosition aPP )
		{
			// A null source gives the default values instead of throwing.
			if ( aPP == null )
			{
				Reset();
				return;
			}
			Set( aPP.Key, aPP.Ai, aPP.DwAmt, aPP.Corner, aPP.StartingExpLevel );
		}


		private void Reset()
		{
			Key = "";
			Ai = PlayerItem.AiType.NONE;
			// The amount and starting level both default to 1, not 0.
			DwAmt = 1;
			Corner = Utility.CornerType.ANY;
			StartingExpLevel = 1;
		}

		private void Set( string aKey, PlayerItem.AiType aAiType, int aDwAmt,
			Utility.CornerType aCorner, int aStartingExpLevel )
		{
			Key = aKey;
			Ai = aAiType;
			DwAmt = aDwAmt;
			Corner = aCorner;
			StartingExpLevel = aStartingExpLevel;
		}


		override public string ToString()
		{
			return "Key=" + Key + ", Ai=" + Ai.ToString() +
				", DwAmt=" + DwAmt.ToString() + ", Corner=" + Corner.ToString() +
				", StartExp=" + StartingExpLevel.ToString();
		}


		/// <summary>
		/// Returns new PlayerPosition objects, so editing the copies leaves the source entries
		/// unchanged. Null or empty input gives an empty list, never null. A null element becomes a
		/// default-valued entry through the copy constructor.
		/// </summary>
		static public List<PlayerPosition> CopyList( List<PlayerPosition> aPlayerPosL )
		{
			List<PlayerPosition> rp = new List<PlayerPosition>();

			if ( aPlayerPosL == null || aPlayerPosL.Count < 1 )
			{
				return rp;
			}

			foreach ( PlayerPosition pp in aPlayerPosL )
			{
				rp.Add( new PlayerPosition( pp ) );
			}

			return rp;

		}


	}
}
