/*
 * Collects ExceptionData entries newest-first in a BindingList that callers bind to through
 * GetBindingData, stripping a marker from each entry's parameters on the way in.
 */
using System;
using System.ComponentModel;
using LaerdalSimulatorAPI;

namespace Common.Model
{
    public class MessagesModel
    {
        // List with exceptions
        private BindingList<ExceptionData> list = new BindingList<ExceptionData>();

        // Constructor
        public MessagesModel()
        {
        }

        // Get binding list for binding the data
        public object GetBindingData()
        {
            return list;
        }

        public void Add(ExceptionData data)
        {
            // Every "%msg=" occurrence is removed, not only a leading one, and inserting at index
            // 0 keeps the newest entry at the top.
            data.Parameters = data.Parameters.Replace("%msg=", "");
            list.Insert(0,data);
        }

        public void Clear()
        {
            list.Clear();
        }
    }
}
