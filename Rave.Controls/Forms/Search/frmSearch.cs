namespace Rave.Controls.Forms.Search
{
    using System;
    using System.Windows.Forms;

    using Rave.ObjectBrowser.Infrastructure.Nodes;
    using Rave.Search.Model;
    using Rave.SearchProvider.Infrastructure.Interfaces;
    using Rave.Types.Infrastructure.Interfaces.Objects;
    using Rave.Types.Objects;

    /// <summary>
    /// Finds objects of a type, or the objects under a node of an object browser, by name, name
    /// hash, XML content or regular expression; double-clicking a result asks to show it.
    /// </summary>
    public class frmSearch : Form
    {
        private readonly string m_objectType;
        private readonly BaseNode m_rootNode;
        private readonly SearchOptionsPanel m_options = new SearchOptionsPanel(true);
        private readonly ListBox m_results = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };

        /// <summary>
        /// Searches the objects of objectType, or those under rootNode when it is given.
        /// </summary>
        public frmSearch(string title, string objectType, BaseNode rootNode)
        {
            m_objectType = objectType;
            m_rootNode = rootNode;
            Text = "Find " + title;
            Size = new System.Drawing.Size(420, 480);
            m_results.DoubleClick += OnResultDoubleClick;
            Controls.Add(m_results);
            Controls.Add(m_options);
            m_options.Find += OnFind;
            AcceptButton = m_options.FindButton;
        }

        /// <summary>
        /// Raised with the name, episode and type of the result to show.
        /// </summary>
        public event Action<string, string, string> FindObject;

        private void OnFind()
        {
            m_results.Items.Clear();
            var provider = new ObjectSearchProvider(m_rootNode == null ? m_objectType : null, m_rootNode);
            var results = provider.Search(m_options.SearchText, m_options.Arguments);
            if (results == null)
            {
                return;
            }
            foreach (SearchResult result in results)
            {
                m_results.Items.Add(new ResultItem(result));
            }
        }

        private void OnResultDoubleClick(object sender, EventArgs e)
        {
            var item = m_results.SelectedItem as ResultItem;
            if (item == null || FindObject == null)
            {
                return;
            }
            string type = m_objectType;
            if (type == null)
            {
                IObjectInstance objectInstance = ObjectInstance.GetObjectMatchingName(item.Result.Name);
                type = objectInstance == null ? null : objectInstance.Type;
            }
            FindObject(item.Result.Name, item.Result.Episode, type);
        }

        private class ResultItem
        {
            public ResultItem(SearchResult result)
            {
                Result = result;
            }

            public SearchResult Result { get; private set; }

            public override string ToString()
            {
                return string.IsNullOrEmpty(Result.Episode) ? Result.Name : Result.Name + " [" + Result.Episode + "]";
            }
        }
    }
}
