/*
 * Groups the game's unit, terrain, player, town and scenario settings behind one object that the
 * rest of the library queries. RestoreSettingsIfNeeded fills each field from its own XML file in
 * the working directory. For any file that fails to load, it builds that type's default set and
 * writes it back, so the next call finds a file there. RestoreSettings deletes the files first to
 * force that rebuild. Most other methods pass straight through to the matching settings object, so
 * the fields must be set, by a constructor or a restore, before they are queried.
 */
using System;
using System.IO;

namespace OrcConquestLib
{
    public class AllSettings
    {
        public UnitSettings mUnitSettings;
        public TerrainSettings mTerrainSettings;
        public PlayerSettings mPlayerSettings;
        public TownSettings mTownSettings;
        /// <summary>
        /// Scenario settings, read from and written to scenariosettings.xml; FindScenario searches
        /// this one.
        /// </summary>
        public ScenarioSettings mStandardSettings;

        /// <summary>
        /// Gives each field a new instance from its parameterless constructor and reads no files. A
        /// later RestoreSettingsIfNeeded replaces all five fields, whether their files load or not.
        /// </summary>
        public AllSettings()
        {
            mUnitSettings = new UnitSettings();
            mTerrainSettings = new TerrainSettings();
            mPlayerSettings = new PlayerSettings();
            mTownSettings = new TownSettings();
            mStandardSettings = new ScenarioSettings();
        }

        /// <summary>
        /// Each of the five members comes from that type's constructor taking the matching member
        /// of aFrom. aFrom must not be null, since its fields are read directly.
        /// </summary>
        public AllSettings( AllSettings aFrom )
        {
            mUnitSettings = new UnitSettings( aFrom.mUnitSettings );
            mTerrainSettings = new TerrainSettings( aFrom.mTerrainSettings );
            mPlayerSettings = new PlayerSettings( aFrom.mPlayerSettings );
            mTownSettings = new TownSettings( aFrom.mTownSettings );
            mStandardSettings = new ScenarioSettings( aFrom.mStandardSettings );
        }

        public ScenarioSetting FindScenario( string aScenario )
        {
            // The null-conditional call returns null when mStandardSettings is null instead of
            // throwing. None of the other lookups has such a guard.
            return mStandardSettings?.FindScenario( aScenario );
        }

        public string GetPlayerKeyFromSideValue( Utility.Side curSide )
        {
            return mPlayerSettings.GetKeyFromSideValue( curSide );
        }

        public string GetPlayerName( Utility.Side aSide )
        {
            return mPlayerSettings.GetName( aSide );
        }

        public int GetPlayerStartSuppression( string moraleKey )
        {
            return mPlayerSettings.GetStartSuppression( moraleKey );
        }

        public Utility.Side GetSideValueFromPlayerKey( string key )
        {
            return mPlayerSettings.GetSideValueFromKey( key );
        }

        public int GetLevelFromTownType( TownItem.TownType aType )
        {
            return mTownSettings.GetLevelFromTownType( aType );
        }

        /// <summary>
        /// Deletes whichever of the five settings files exist, using relative names resolved
        /// against the current working directory. A file that is absent is skipped, not treated as
        /// an error.
        /// </summary>
        public void RestoreSettings()
        {
            if ( File.Exists( "scenariosettings.xml" ) )
            {
                File.Delete( "scenariosettings.xml" );
            }

            if ( File.Exists( "townsettings.xml" ) )
            {
                File.Delete( "townsettings.xml" );
            }

            if ( File.Exists( "unitsettings.xml" ) )
            {
                File.Delete( "unitsettings.xml" );
            }

            if ( File.Exists( "terrainsettings.xml" ) )
            {
                File.Delete( "terrainsettings.xml" );
            }

            if ( File.Exists( "playersettings.xml" ) )
            {
                File.Delete( "playersettings.xml" );
            }

            // Reloads straight after the deletes. Any file that then fails to load is rebuilt from
            // defaults and saved, so memory and disk end up holding the same values.
            RestoreSettingsIfNeeded();
        }

        /// <summary>
        /// Loads the five files in a fixed order: scenario, town, unit, terrain, player. Each load
        /// has its own try, so one bad file falls back to defaults without touching the others.
        /// </summary>
        public void RestoreSettingsIfNeeded()
        {
            try
            {
                mStandardSettings = ScenarioSettings.LoadFromXml( "scenariosettings.xml" );
            }
            catch ( Exception )
            {
                // Any exception from LoadFromXml lands here, whatever its cause. A fresh object is
                // filled by CreateScenarioSettings and saved under the same name. An exception
                // from that save is not caught, so it leaves the method with the later settings
                // still holding their earlier values.
                mStandardSettings = new ScenarioSettings();
                mStandardSettings.CreateScenarioSettings();
                mStandardSettings.SaveToXml( "scenariosettings.xml" );
            }

            try
            {
                mTownSettings = TownSettings.LoadFromXml( "townsettings.xml" );
            }
            catch ( Exception )
            {
                // Same fallback as for scenarios, with CreateTownTypes supplying the defaults.
                mTownSettings = new TownSettings();
                mTownSettings.CreateTownTypes();
                mTownSettings.SaveToXml( "townsettings.xml" );
            }

            try
            {
                mUnitSettings = UnitSettings.LoadFromXml( "unitsettings.xml" );
            }
            catch ( Exception )
            {
                // Same fallback, with CreateUnitTypes supplying the default unit types.
                mUnitSettings = new UnitSettings();
                mUnitSettings.CreateUnitTypes();
                mUnitSettings.SaveToXml( "unitsettings.xml" );
            }

            try
            {
                mTerrainSettings = TerrainSettings.LoadFromXml( "terrainsettings.xml" );
            }
            catch ( Exception )
            {
                // Same fallback, with CreateTerrainTypes supplying the default terrain types.
                mTerrainSettings = new TerrainSettings();
                mTerrainSettings.CreateTerrainTypes();
                mTerrainSettings.SaveToXml( "terrainsettings.xml" );
            }

            try
            {
                mPlayerSettings = PlayerSettings.LoadFromXml( "playersettings.xml" );
            }
            catch ( Exception )
            {
                // Same fallback, with CreatePlayerTypes supplying the default player types.
                mPlayerSettings = new PlayerSettings();
                mPlayerSettings.CreatePlayerTypes();
                mPlayerSettings.SaveToXml( "playersettings.xml" );
            }
        }

        public int GetMaxMovementByUnitType( SpyItem.UnitType aType )
        {
            return mUnitSettings.GetMaxMovementByType( aType );
        }

        public int GetMaxHitPointsByUnitType( SpyItem.UnitType aType )
        {
            return mUnitSettings.GetMaxHitPointsByType( aType );
        }

        public string GetUnitFormat( Utility.Side aSide, SpyItem.UnitType aUnType, int aZoomLevel, bool aIsAttacking, bool aHasLittleMove )
        {
            return mUnitSettings.GetUnitFormat( aSide, aUnType, aZoomLevel, aIsAttacking, aHasLittleMove );
        }

        public string GetUnitTypeName( SpyItem.UnitType aUnitType )
        {
            return mUnitSettings.GetUnitTypeName( aUnitType );
        }

        public UnitSettings.BASIC_TYPE GetBasicUnitType( SpyItem.UnitType unType )
        {
            return mUnitSettings.GetBasicType( unType );
        }

        public UnitSettings.BASIC_SIZE GetBasicUnitSize( SpyItem.UnitType unType )
        {
            return mUnitSettings.GetBasicSize( unType );
        }

        public TechDefItem.TechType GetTechTypeFromUnitType( SpyItem.UnitType uType )
        {
            return mUnitSettings.GetTechTypeFromUnitType( uType );
        }

        /// <summary>
        /// GetMinDwellingByType further down makes the same call to mUnitSettings, so for the same
        /// unit type both return the same string.
        /// </summary>
        public string GetMinDwellingByUnitType( SpyItem.UnitType uType )
        {
            return mUnitSettings.GetMinDwellingByType( uType );
        }

        /// <summary>
        /// Takes the string form of a dwelling key, the same type GetMinDwellingByUnitType returns.
        /// A caller can chain the two to go from a unit type to a town type.
        /// </summary>
        public TownItem.TownType GetTownTypeFromDwellingKey( string minDwellingKey )
        {
            return mTownSettings.GetTownTypeFromDwellingKey( minDwellingKey );
        }

        public int GetHpRepairUnitCost( SpyItem.UnitType unType )
        {
            return mUnitSettings.GetHpRepairCost( unType );
        }

        /// <summary>
        /// Terrain lookups read mTerrainSettings, so they reflect whatever terrainsettings.xml held
        /// at the last restore.
        /// </summary>
        public int GetTerrainMoveCost( Terrain.TerrainType terType )
        {
            return mTerrainSettings.GetMoveCost( terType );
        }

        public int GetTerrainDefBonus( Terrain.TerrainType terType )
        {
            return mTerrainSettings.GetDefBonus( terType );
        }

        public string GetMinDwellingByType( SpyItem.UnitType aType )
        {
            return mUnitSettings.GetMinDwellingByType( aType );
        }

        public TechDefItem.TechType GetTechTypeFromTownType( TownItem.TownType aType )
        {
            return mTownSettings.GetTechTypeFromTownType( aType );
        }

        public string GetNameFromDwellingLevel( int level )
        {
            return mTownSettings.GetNameFromLevel( level );
        }

        public TownItem.TownType GetTownTypeFromDwellingLevel( int level )
        {
            return mTownSettings.GetTownTypeFromLevel( level );
        }

        /// <summary>
        /// Both arguments are passed through unchanged to TownSettings.GetIdStringFromTownType.
        /// </summary>
        public string GetDwellingIdStringFromTownType( TownItem.TownType townType, int aValue )
        {
            return mTownSettings.GetIdStringFromTownType( townType, aValue );
        }

        public int GetCostFromUnitType( SpyItem.UnitType unType )
        {
            return mUnitSettings.GetCostFromUnitType( unType );
        }

        /// <summary>
        /// The morale key string is resolved by PlayerSettings alone, and GetPlayerStartSuppression
        /// takes a key of the same kind.
        /// </summary>
        public MoraleEnum GetPlayerMoraleEnum( string moraleKey )
        {
            return mPlayerSettings.GetMoraleEnum( moraleKey );
        }

        public PlayerEnum GetPlayerEnum( Utility.Side aSide )
        {
            return mPlayerSettings.GetPlayerEnum( aSide );
        }
    }
}
