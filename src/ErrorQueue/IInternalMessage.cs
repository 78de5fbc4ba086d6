using System.Linq;

namespace E7770CalFileLibrary.ErrorQueue
{
    /// <summary>
    /// Data structure for storing information about a throw exception for later verification
    /// and saving to log file for later review.
    /// </summary>
    public interface IInternalMessage
    {
        /// <summary>
        /// Identifies the type of exception that was thrown: InvalidData, CellNotFound, WrongLayout,
        /// WrongSize, FileNotFound, InterpolationError, IOException, IndexOutOfRange
        /// </summary>
        string InternalExceptionType { get; set; }
        /// <summary>
        /// The name of the method or property that raised the exception.
        /// </summary>
        string MethodName { get; set; }
        /// <summary>
        /// The name of the file from which the exception was generated
        /// </summary>
        string FileName { get; set; }
        /// <summary>
        /// The maximum number of columns in the file from which the exception was generated.
        /// Zero means this field not applicable.
        /// </summary>
        int FileMaxColumns { get; set; }
        /// <summary>
        /// The maximum number of rows in the file from which the exception was generated.
        /// Zero means this field not applicable.
        /// </summary>
        int FileMaxRows { get; set; }
        /// <summary>
        /// The column on which the exception was raised; 0 means not applicable.
        /// </summary>
        int ErrorColumn { get; set; }
        /// <summary>
        /// The row on which the exception was raised; 0 means not applicable.
        /// </summary>
        int ErrorRow { get; set; }
        /// <summary>
        /// A more detailed explanation of the exception.
        /// </summary>
        string FullException { get; set; }
        /// <summary>
        /// Method to return all the constituent fields of an IInternalMessage in string format.
        /// </summary>
        /// <returns>
        /// Returns a string containing the information about the exception.
        /// </returns>
        string GetFullMessage();
    }
}
