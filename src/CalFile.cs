namespace E7770CalFileLibrary
{
    /// <summary>
    /// Cal File Info.
    /// </summary>
    public class CalFile
    {
        #region Public Properties

        /// <summary>
        /// The name is the lookup key used to find the table.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// RowCount and ColCount define the table's shape for filling, fetching and zero-padding.
        /// </summary>
        public int RowCount { get; private set; }
        public int ColCount { get; private set; }
        /// <summary>
        /// Table numbers run from 1 in CalFiles, in list order.
        /// </summary>
        public int Number { get; private set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor for Cal File Info.
        /// </summary>
        /// <param name="name">Cal File Name.</param>
        /// <param name="rowCount">Cal File Row Count.</param>
        /// <param name="colCount">Cal File Column Count.</param>
        /// <param name="number">Cal File Number.</param>
        public CalFile(string name, int rowCount, int colCount, int number)
        {
            Name = name;
            RowCount = rowCount;
            ColCount = colCount;
            Number = number;
        }
        #endregion
    }
}
