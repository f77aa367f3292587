/*
 * Keeps an editable list of tags in step with a comma-separated "tags" attribute on a child XML
 * element of an object instance. The constructor finds the child whose name equals the alias,
 * under the given node or else the instance's own node, and loads the attribute's non-blank
 * entries into an observable collection. Key presses, AddTag and the RemoveTag command change the
 * collection, and each change is written back through SetList, which rewrites or drops the
 * attribute and marks the instance dirty. When the instance's references change, a missing node is
 * looked up again, and the list is rewritten if the bank is checked out.
 */
using GalaSoft.MvvmLight.Command;
using Rave.Types.Infrastructure.Interfaces.Objects;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using System.Xml;
using WPFToolLib.Extensions;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;

namespace Rave.TagEditor
{
    public class TagListViewModel : INotifyPropertyChanged
    {
        public TagListViewModel(IObjectInstance objectInstance, string alias, XmlNode node)
        {
            this.ObjectInstance = objectInstance;
            objectInstance.ReferencesChanged += OnObjectReferencesChanged;
            _alias = alias;
            // Node stays null when no child element has the alias name; every later write is then
            // skipped.
            if (node == null)
                Node = objectInstance.Node?.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Name == _alias);
            else
                Node = node.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Name == _alias);
            Tags = new ObservableCollection<string>();

            // Any add or remove raises a change for "Tags" so bindings on the collection refresh.
            Tags.CollectionChanged += (sender, e) => PropertyChanged.Raise(this, "Tags");

            // Only the whole attribute value is trimmed, so "a, b" loads "a" and " b", while the
            // empty entry from "a,,b" is skipped.
            if (GetListValue(Node, "tags") != null)
            {
                foreach (string item in GetListValue(Node, "tags"))
                {
                    if (!string.IsNullOrWhiteSpace(item))
                    {
                        Tags.Add(item);
                    }
                }
            }
            // The attribute is rewritten even when the tag was not in the list.
            RemoveTag = new RelayCommand<string>(tag =>
            {
                Tags.Remove(tag);
                SetList();
            });
        }

        private void OnObjectReferencesChanged()
        {
            if (Node == null)
                Node = ObjectInstance.Node?.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.Name == _alias);

            if (IsCheckedOut)
            {
                SetList();
            }
        }

        public ObservableCollection<string> Tags { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        private IObjectInstance _objectInstance;
        private string _alias;
        private string _lastText = string.Empty;

        internal void OnKeyDown(KeyEventArgs e)
        {
            // Return or comma commits the box text; blank or duplicate raw text is not added, but
            // the box is still cleared.
            if (e.Key.Equals(Key.Return) || e.Key.Equals(Key.OemComma))
            {
                var txt = e.Source as TextBox;
                if (txt != null)
                {
                    if (!Tags.Contains(txt.Text) && !string.IsNullOrWhiteSpace(txt.Text))
                    {
                        // AddTag checks for duplicates again after cleaning the text, since
                        // cleaning can turn distinct inputs into the same tag.
                        AddTag(txt.Text);
                        SetList();
                    }
                    txt.Clear();
                }
            }

            if (e.Key.Equals(Key.Back))
            {
                var txt = e.Source as TextBox;
                // Backspace removes the last tag only when the box was already empty before the
                // key, so ordinary text editing is unaffected.
                if (txt != null && txt.Text.Length == 0 && _lastText.Length == 0)
                {
                    if (Tags.Count > 0)
                    {
                        Tags.RemoveAt(Tags.Count - 1);

                        SetList();
                    }
                }
            }

            // Recording the text at every key lets the next Backspace tell whether the box was
            // empty at the previous key as well.
            var box = e.Source as TextBox;
            if (box != null)
            {
                _lastText = box.Text;
            }
        }

        /// <summary>
        /// Keeps only ASCII digits, ASCII letters and underscores, so "né-1" becomes "n1"; accented
        /// letters are dropped too.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        public RelayCommand<string> RemoveTag { get; private set; }

        public IObjectInstance ObjectInstance
        {
            get
            {
                return _objectInstance;
            }
            set
            {
                _objectInstance = value;
                PropertyChanged.Raise(this, "ObjectInstance");
            }
        }

        public bool IsCheckedOut => ObjectInstance.Bank.IsCheckedOut;

        public XmlNode Node { get; private set; }

        /// <summary>
        /// Returns null when the node or the attribute is absent, which the constructor treats as
        /// no tags.
        /// </summary>
        private IList<string> GetListValue(XmlNode node, string valName)
        {
            if (node != null && node.Attributes != null && node.Attributes[valName] != null)
                return node.Attributes[valName].Value.Trim().Split(',').ToList();
            return null;
        }

        private void SetList(XmlNode node, string valName)
        {
            if (node == null)
            {
                return;
            }

            XmlAttribute attribute = null;
            if (node.Attributes != null)
            {
                attribute = node.Attributes[valName];
            }

            // The attribute is created first and dropped again below when the list is empty, so an
            // empty list leaves no "tags" attribute at all.
            if (attribute == null)
            {
                attribute = node.OwnerDocument.CreateAttribute(valName);
                node.Attributes.Append(attribute);
            }

            if (Tags.Count == 0)
            {
                node.Attributes.Remove(attribute);
            }
            else
            {
                // Joined with no spaces, so ["a","b"] is stored as "a,b".
                attribute.Value = string.Join(",", Tags);
            }

            // Only reached when a node exists; with no node nothing is marked dirty.
            ObjectInstance.MarkAsDirty();
        }

        private void SetList()
        {
            SetList(Node, "tags");
            // Lets the view re-query whether RemoveTag can run now that the list has changed.
            RemoveTag.RaiseCanExecuteChanged();
        }
        public void AddTag(string text)
        {
            if (Tags.Contains(text) || string.IsNullOrWhiteSpace(text))
                return;
            // Spaces become underscores before cleaning: "rock & roll" becomes "rock_&_roll" and
            // then "rock__roll".
            text = RemoveSpecialCharacters(text.Replace(" ", "_"));
            if (text.Length == 0 || Tags.Contains(text))
                return;
            Tags.Add(text);
            SetList();
        }
    }
}
