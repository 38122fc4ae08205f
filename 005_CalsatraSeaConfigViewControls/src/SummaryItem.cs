/*
 * Holds one table row of a group, a name and up to five app values, plus per-column error messages
 * served through IDataErrorInfo; ExportObject bundles rows of this kind with consequence column
 * titles.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Calsatra.SeaConfig.ViewControls
{
    public class SummaryItem : IDataErrorInfo
    {
        public string Group { get; set; }

        public string Name { get; set; }

        public string App0 { get; set; }

        public string App1 { get; set; }

        public string App2 { get; set; }

        public string App3 { get; set; }

        public string App4 { get; set; }

        /// <summary>
        /// Maps a column name to its latest error message; SetError, GetError and the indexer all
        /// share it.
        /// </summary>
        private Dictionary<string, string> dataErrorLookup = new Dictionary<string, string>();

        public SummaryItem(string group, string name,
            string app0 = null, string app1 = null, string app2 = null, string app3 = null, string app4 = null)
        {
            this.Group = group;
            this.Name = name;
            this.App0 = app0;
            this.App1 = app1;
            this.App2 = app2;
            this.App3 = app3;
            this.App4 = app4;
        }

        /// <summary>
        /// Adds or overwrites, so setting one column twice keeps only the second message.
        /// </summary>
        public void SetError(string columnName, string error)
        {
            if(!dataErrorLookup.ContainsKey(columnName))
            {
                dataErrorLookup.Add(columnName, error);
            }
            else
            {
                dataErrorLookup[columnName] = error;
            }
        }

        public string[] GetError()
        {
            // Gives messages without their column names; empty array when none were set.
            return dataErrorLookup.Values.ToArray();
        }

        public string Error
        {
            // Always the fixed text "Error", whatever is stored.
            get { return "Error"; }
        }

        public string this[string columnName]
        {
            get 
            { 
                if(dataErrorLookup.ContainsKey(columnName))
                {
                    return dataErrorLookup[columnName];
                }

                // Null signals no error for this column.
                return null;
            }
        }
    }

    public class ExportObject
    {
        public List<string> ConsequenceColumnTitles;

        public List<SummaryItem> SummaryItems;

        public List<SummaryItem> ConsequenceItems;
    }
}
