namespace UploadFiles
{
    /// <summary>
    /// The values are the column indexes in the task view, from 0 for Country up to 4 for Path.
    /// </summary>
    public enum ColumnNum
    {
        /// <summary>
        /// Country
        /// </summary>
        EM_COUNTRY,
        /// <summary>
        /// Status
        /// </summary>
        EM_STATUS,
        /// <summary>
        /// Size
        /// </summary>
        EM_SIZE,
        /// <summary>
        /// Time
        /// </summary>
        EM_TIME,
        /// <summary>
        /// Path
        /// </summary>
        EM_PATH
    };
}
