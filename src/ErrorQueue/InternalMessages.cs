using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace E7770CalFileLibrary.ErrorQueue
{
    /// <information>
    /// Container for IInternalMessage objects
    /// Each instance of this object shall NOT be shared between anything in any way.
    /// Usage is as follows:
    /// 	MyMessageQueue = new MessageQueue();
    /// 	MyMessageQueue.EnqueueMessage(new MessageBase());
    /// 	MyMessageQueue.EnqueueMessage(new MessageBase());
    /// 	if(MyMessageQueue.Length() == 2)
    /// 	{
    /// 		MyMessageQueue.ClearQueue();
    /// 	}
    /// </information>
    public class MessageQueue
    {
        /// <summary>
        /// First in first out queue of messages
        /// </summary>
        private ConcurrentQueue<string> m_Queue = new ConcurrentQueue<string>();

        /// <summary>
        /// Get the size of the queue.  Useful for knowing to clear queue,
        /// or to perform a certain action on queue exceeding a certain inclusive value
        /// </summary>
        /// <returns></returns>
        public int Length()
        {
            return m_Queue.Count;
        }
        /// <summary>
        /// Was something captured?
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty()
        {
            return m_Queue.Count == 0;
        }

        /// <summary>
        /// Useful for just giving a pass / failed in cal file validation set
        /// </summary>
        /// <returns></returns>
        public List<string> ClearQueue()
        {
            var outVal = new List<string>();

            string message;
            // Drains until empty. Messages enqueued by another thread during the drain may also be
            // collected.
            while (m_Queue.TryDequeue(out message))
            {
                outVal.Add(message);
            }

            return outVal;
        }

        /// <summary>
        /// Add a new message to the Queue
        /// </summary>
        public void EnqueueMessage(IInternalMessage message)
        {
            // A null message is skipped, so a lookup that reports nothing adds no entry to the
            // queue.
            if (message != null)
                m_Queue.Enqueue(message.GetFullMessage());
        }
    }

    public class InternalMessageBase : IInternalMessage
    {
        private string internalExceptionType;

        public string InternalExceptionType
        {
            get { return internalExceptionType; }
            set { internalExceptionType = value; }
        }

        private string methodName;

        public string MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }

        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The nullable backing field makes a never-set value read as 0; in practice the
        /// constructor always assigns it.
        /// </summary>
        private int? fileMaxColumns;

        public int FileMaxColumns
        {
            get { return fileMaxColumns ?? 0; }
            set { fileMaxColumns = value; }
        }

        private int? fileMaxRows;

        public int FileMaxRows
        {
            get { return fileMaxRows ?? 0; }
            set { fileMaxRows = value; }
        }

        private int? errorColumn;

        public int ErrorColumn
        {
            get { return errorColumn ?? 0; }
            set { errorColumn = value; }
        }

        private int? errorRow;

        public int ErrorRow
        {
            get { return errorRow ?? 0; }
            set { errorRow = value; }
        }

        private string fullException;

        public string FullException
        {
            get { return fullException; }
            set { fullException = value; }
        }

        public InternalMessageBase(string internalExType, string mName, string fName, int fMaxCol, int fMaxRows, int errCol, int errRow, string fullEx)
        {            
            // Null or empty strings are stored as "", so the formatted message never contains a
            // null argument.
            internalExceptionType = !string.IsNullOrEmpty(internalExType) ? internalExType : "";
            methodName = !string.IsNullOrEmpty(mName) ? mName : "";
            fileName = !string.IsNullOrEmpty(fName) ? fName : "";
            fileMaxColumns = fMaxCol;
            fileMaxRows = fMaxRows;
            errorColumn = errCol;
            errorRow = errRow;
            fullException = !string.IsNullOrEmpty(fullEx) ? fullEx : "";
        }

        public string GetFullMessage()
        {
            // The \\n produces a literal backslash-n in the text, not a line break.
            return string.Format("E7770CalFileLibrary Error caught in method {0} of type: {1}, at File: {2} (Max columns,rows: {3},{4}) at Column,Row: {5},{6} ) \\n Full Exception: {7}", MethodName, InternalExceptionType, FileName, FileMaxColumns, FileMaxRows, ErrorColumn, ErrorRow, FullException);
        }
    }

    public class GeneralInternalMessage : InternalMessageBase
    {
        public GeneralInternalMessage(string internalExType, string mName, string fName, int fMaxCol, int fMaxRows, int errCol, int errRow, string fullEx) : base (internalExType, mName, fName, fMaxCol, fMaxRows, errCol, errRow, fullEx)
        {
        }
    }
    
}
