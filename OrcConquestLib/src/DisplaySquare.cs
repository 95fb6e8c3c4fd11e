/*
 * Records the names of shapes drawn on a RectCanvas for one board square, so they can later be
 * found and removed by name. The copy constructor gives the copy its own name lists, and the Clear
 * methods remove the named shapes from the canvas.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using WpfGameLib;

using HexLib;

using static OrcConquestLib.Utility;
using HexPathLib;
using static OrcConquestLib.Terrain;


namespace OrcConquestLib
{
    public class DisplaySquare
    {
        public string TerrainName;
        public string terrFigureName;
        public string opacityFigureName;
        public string sideHighlightFigureName;
        public string improvementFigureName;
        public List<string> attackFigureNames;
        public List<string> spyShapeNames;
        public DisplaySquare()
        {
            this.TerrainName = null;
            this.terrFigureName = null;
            this.opacityFigureName = null;
            this.sideHighlightFigureName = null;
            this.improvementFigureName = null;
            this.attackFigureNames = new List<string>();
            this.spyShapeNames = new List<string>();
        }
        public DisplaySquare(DisplaySquare aFrom)
        {
            this.TerrainName = aFrom.TerrainName;
            this.terrFigureName = aFrom.terrFigureName;
            this.opacityFigureName = aFrom.opacityFigureName;
            this.sideHighlightFigureName = aFrom.sideHighlightFigureName;
            this.improvementFigureName = aFrom.improvementFigureName;
            // New lists are created and filled, so adding or removing names on the copy leaves the
            // source's lists unchanged. A null source list becomes an empty one.
            this.attackFigureNames = new List<string>();
            if (aFrom.attackFigureNames != null)
            {
                this.attackFigureNames.AddRange(aFrom.attackFigureNames);
            }
            this.spyShapeNames = new List<string>();
            if (aFrom.spyShapeNames != null)
            {
                this.spyShapeNames.AddRange(aFrom.spyShapeNames);
            }
        }

        /// <summary>
        /// Removes the shapes from the canvas only. The names stay in spyShapeNames, so a later
        /// call asks the canvas to remove them again.
        /// </summary>
        public void ClearSpyShapeNames(RectCanvas gc)
        {
            foreach (string curName in this.spyShapeNames)
            {
                gc.RemoveShapeByName(curName);
            }
        }
        /// <summary>
        /// Works the same way for attack figures: the canvas shapes go, but attackFigureNames is
        /// kept.
        /// </summary>
        public void ClearAttackFigureNames(RectCanvas gc)
        {
            foreach (string curName in this.attackFigureNames)
            {
                gc.RemoveShapeByName(curName);
            }
        }

        public override string ToString()
        {
            return "TerrainName='" + this.TerrainName;
        }
    }
}
