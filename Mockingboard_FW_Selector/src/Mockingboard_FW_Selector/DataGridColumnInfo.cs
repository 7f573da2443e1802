namespace Mockingboard_FW_Selector
{
    /// <summary>
    /// Represents the content of the data grid columns in Mockingboard FW info
    /// </summary>
    public class DataGridColumnInfo
    {
        /// <summary>
        /// Header is shown text; an empty header is used for the button column.
        /// </summary>
        public string Header { get; set; }
        public string BindingPath { get; set; }
        public bool IsButtonColumn { get; set; }
    }
}
