/*
 * Parses a text block of recorded track data into header fields and a list of per-line recorded
 * entries. The constructor reads the text line by line: lines starting with known labels fill the
 * name, comments, user delay and plug-ins fields, and a line starting with "CHANNEL" marks where
 * data rows begin. After that marker, each line that matches no header label becomes a
 * LineRecordedData. Properties expose the header fields for editing and the rows as a read-only
 * view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// Recorded track object. Reads line data from the raw track text data.
    /// </summary>
    public class Track
    {
        #region Fields

        private string _name;
        private string _comments;
        private int _userDelaySamples;
        private string _plugins;
        private List<LineRecordedData> _recordedData;

        #endregion

        #region Constructors
        /// <summary>
        /// Construct track from the raw track data.
        /// </summary>
        /// <param name="data"></param>
        public Track(String data)
        {
            _recordedData = new List<LineRecordedData>();

            using (System.IO.StringReader reader = new System.IO.StringReader(data))
            {
                // dataStarted stays false until a "CHANNEL" line is seen, so nothing before the
                // column header becomes a data row.
                bool dataStarted = false;
                String line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("TRACK NAME:"))
                    {
                        // Replace removes every occurrence of the label, not just the leading one,
                        // before trimming.
                        _name = line.Replace("TRACK NAME:", "").Trim();
                        continue;
                    }
                    if (line.StartsWith("COMMENTS:"))
                    {
                        _comments = line.Replace("COMMENTS:", "").Trim();
                        continue;
                    }
                    if (line.StartsWith("USER DELAY:"))
                    {
                        String s = line.Replace("USER DELAY:", "");
                        // For example, "USER DELAY: 12 Samples" becomes "12"; TryParse sets the
                        // field to 0 when the text is not an integer.
                        s = s.Replace("Samples", "").Trim();
                        int.TryParse(s, out _userDelaySamples);
                        continue;
                    }
                    if (line.StartsWith("PLUG-INS:"))
                    {
                        _plugins = line.Replace("PLUG-INS:", "").Trim();
                        continue;
                    }
                    // The CHANNEL line itself is skipped, and header labels are still checked
                    // after it, so header-like lines never become data rows.
                    if (line.StartsWith("CHANNEL"))
                    {
                        dataStarted = true;
                        continue;
                    }
                    // After the marker, every remaining line that matches no label, blank ones
                    // included, is passed to LineRecordedData.
                    if (dataStarted)
                        _recordedData.Add(new LineRecordedData(line));
                }
            }
        }
        #endregion

        #region Properties 

        /// <summary>
        /// Name of recorded track.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Track comments field.
        /// </summary>
        public String Comments
        {
            get { return _comments; }
            set { _comments = value; }
        }

        /// <summary>
        /// User delay samples amount.
        /// </summary>
        public int UserDelaySamples
        {
            get { return _userDelaySamples; }
            set { _userDelaySamples = value; }
        }

        /// <summary>
        /// Track plugin name.
        /// </summary>
        public String Plugin
        {
            get { return _plugins; }
            set { _plugins = value; }
        }

        /// <summary>
        /// Recorded track data.
        /// </summary>
        public ReadOnlyCollection<LineRecordedData> RecordedData
        {
            // Each call wraps the live list in a new read-only view, so callers cannot add or
            // remove rows.
            get { return _recordedData.AsReadOnly(); }
        }

        #endregion
    }

} // LORVIVIO.Text.Model namespace
