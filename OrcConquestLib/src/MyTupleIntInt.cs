namespace OrcConquestLib
{
    /// <summary>
    /// A row and column pair, Item1 the row and Item2 the column. A class of its own because
    /// XmlSerializer cannot write a Tuple.
    /// </summary>
    public class MyTupleIntInt
    {
        public int Item1 { get; set; }

        public int Item2 { get; set; }

        public MyTupleIntInt()
        {
            Item1 = 0;
            Item2 = 0;
        }

        public MyTupleIntInt(int aRow, int aCol)
        {
            Item1 = aRow;
            Item2 = aCol;
        }

        public bool SameCoordinate(MyTupleIntInt aOther)
        {
            return Item1 == aOther.Item1 && Item2 == aOther.Item2;
        }

        public override string ToString()
        {
            return "[R" + Item1.ToString() + ",C" + Item2.ToString() + "]";
        }
    }
}
