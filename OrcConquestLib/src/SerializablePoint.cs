namespace OrcConquestLib
{
    /// <summary>
    /// A board location that XmlSerializer can write: X is the column and Y the row.
    /// </summary>
    public class SerializablePoint
    {
        public int X { get; set; }

        public int Y { get; set; }

        public SerializablePoint()
        {
            X = 0;
            Y = 0;
        }

        public SerializablePoint(int aX, int aY)
        {
            X = aX;
            Y = aY;
        }
    }
}
