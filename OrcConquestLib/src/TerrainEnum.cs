/*
 * Holds one terrain type's key, move cost and defence bonus, set through the constructor or the
 * public properties.
 */
namespace OrcConquestLib {
	public class TerrainEnum {
		private string _aKey;
		/// <summary>
		/// The property reads and writes the _aKey field, so the constructor and ToString use the
		/// same value.
		/// </summary>
		public string TerrainKey { get => _aKey; set => _aKey = value; }
		public Terrain.TerrainType TerType { get; set; }
		public int MoveCost { get; set; }
		public int DefBonus { get; set; }

		public TerrainEnum() {

		}

		public TerrainEnum(string aTerrainKey, Terrain.TerrainType aTerType, int aMoveCost, int aDefBonus) {
			_aKey = aTerrainKey;
			TerType = aTerType;
			MoveCost = aMoveCost;
			DefBonus = aDefBonus;
		}

		public override string ToString() {
			return $"TerrainKey='{_aKey}', TerType={TerType}, MoveCost={MoveCost}, DefBonus={DefBonus}";
		}
	}
}
