namespace CP
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// Captured and received clipboard texts, newest first, at most
    /// Settings.Instance.SizeClipboardHistory of them.
    /// </summary>
    public class ClipboardHistory
    {
        private readonly List<string> entries = new List<string>();

        /// <summary>
        /// Puts a text on top of the history; the oldest entries past the size are dropped.
        /// </summary>
        public void Add(string text)
        {
            this.entries.Insert(0, text);
            while (this.entries.Count > Settings.Instance.SizeClipboardHistory)
            {
                this.entries.RemoveAt(this.entries.Count - 1);
            }
        }

        /// <summary>
        /// Replaces the list view's items with the entries, newest on top.
        /// </summary>
        public void PutToListView(ListView listView)
        {
            listView.Items.Clear();
            foreach (string text in this.entries)
            {
                listView.Items.Add(text);
            }
        }

        /// <summary>
        /// Empties the history.
        /// </summary>
        public void Clear()
        {
            this.entries.Clear();
        }
    }
}
