/*
 * Holds a server's binary and resource path pair, and the combo-box item that shows a name for
 * such a pair.
 */
namespace UploadFiles
{
    #region structure

    public struct StructServerPath
    {
        public string Binary;
        public string Resource;

        public StructServerPath(string binary, string resource)
        {
            Binary = binary;
            Resource = resource;
        }
    }

    /// <summary>
    /// cmb_Server 的項目：DisplayMember 為 DataName，ValueMember 為 DataValue。
    /// </summary>
    public struct ComboBoxData
    {
        public string DataName { get; private set; }
        public StructServerPath DataValue { get; private set; }

        /// <summary>
        /// The this() call zero-initialises the struct first, which older C# compilers require
        /// before auto-properties can be assigned in a struct constructor.
        /// </summary>
        public ComboBoxData(string name, StructServerPath value)
            : this()
        {
            DataName = name;
            DataValue = value;
        }
    }

    #endregion
}
