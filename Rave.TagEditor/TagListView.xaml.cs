/*
 * Hosts an editable tag list for one field of an object instance, backed by a TagListViewModel.
 * The view model is built lazily once ObjectInstance, FieldName and Node are all non-null, whether
 * they come from the constructor or from bindings. Every dependency-property change and every
 * input handler calls SetupDataContext to get that model. Input reaches the model only while it
 * reports IsCheckedOut.
 */
using Rave.Types.Infrastructure.Interfaces.Objects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace Rave.TagEditor
{
    public partial class TagListView : UserControl
    {
        /// <summary>
        /// Each property assignment fires the change callback, so the model is created on the third
        /// assignment and the final call just returns it.
        /// </summary>
        public TagListView(IObjectInstance objectInstance, string fieldAlias, XmlNode node)
        {
            InitializeComponent();
            ObjectInstance = objectInstance;
            FieldName = fieldAlias;
            Node = node;
            SetupDataContext();
        }

        /// <summary>
        /// With this constructor no model exists until all three dependency properties are set.
        /// </summary>
        public TagListView()
        {
            InitializeComponent();
            SetupDataContext();
        }

        /// <summary>
        /// All three properties share one change callback that retries creating the model.
        /// </summary>
        public static readonly DependencyProperty ObjectInstanceProperty = DependencyProperty.Register("ObjectInstance", typeof(IObjectInstance), typeof(TagListView), new PropertyMetadata(null, DependencyPropertyChanged));

        public IObjectInstance ObjectInstance
        {
            get { return (IObjectInstance)GetValue(ObjectInstanceProperty); }
            set { SetValue(ObjectInstanceProperty, value); }
        }

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(TagListView), new PropertyMetadata(null, DependencyPropertyChanged));

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public static readonly DependencyProperty NodeProperty = DependencyProperty.Register("Node", typeof(XmlNode), typeof(TagListView), new PropertyMetadata(null, DependencyPropertyChanged));

        public XmlNode Node
        {
            get { return (XmlNode)GetValue(NodeProperty); }
            set { SetValue(NodeProperty, value); }
        }

        private static void DependencyPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var listview = (TagListView)d;
            listview.SetupDataContext();

        }

        /// <summary>
        /// Leaving the box commits its text as a tag only when checked out, but the text is cleared
        /// either way.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var dataContext = SetupDataContext();
            if (dataContext != null && dataContext.IsCheckedOut)
            {
                dataContext.AddTag(NewTagTextBox.Text);
            }
            NewTagTextBox.Clear();
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dataContext = SetupDataContext();
            if (dataContext != null && dataContext.IsCheckedOut)
            {
                NewTagTextBox.Focus();
                NewTagTextBox.SelectAll();
                // Marking the event handled stops it from routing further once focus has moved to
                // the text box.
                e.Handled = true;
            }
        }

        private TagListViewModel SetupDataContext()
        {
            TagListViewModel tagListViewModel = null;
            // An inherited DataContext that is already a TagListViewModel is reused as is, so
            // later property changes never replace an existing model.
            if (!(DataContext is TagListViewModel))
            {
                if (ObjectInstance != null && FieldName != null && Node != null)
                {
                    tagListViewModel = new TagListViewModel(ObjectInstance, FieldName, Node);
                    DataContext = tagListViewModel;
                }
            }
            else
            {
                return (TagListViewModel)DataContext;
            }
            return tagListViewModel;
        }

        private void NewTagTextBox_OnKeyUP(object sender, KeyEventArgs e)
        {
            var dataContext = SetupDataContext();
            if (dataContext != null && dataContext.IsCheckedOut)
            {
                // Key-up events are forwarded to the model's OnKeyDown handler.
                dataContext.OnKeyDown(e);
            }
        }
    }
}
