/*
 * Parses one recording data line of whitespace-separated fields into channel, event, clip name,
 * start time, end time, duration and state. Channel and event are parsed as integers and the
 * others are kept as raw text. The start and end texts are also turned into nullable DateTime
 * values by GetDateTime, once, in the constructor, so those four values never change afterwards.
 */
using System;
using System.Globalization;

namespace LORVIVIO.Text.Model
{
    public class LineRecordedData
    {
        #region Fields
        private int _channel;

        private int _event;

        private String _clipName;

        private DateTime? _startDateTime;

        private String _startTime;

        private DateTime? _endDateTime;

        private String _endTime;

        private String _duration;

        private String _state;
        #endregion // Fields

        #region Constructor(s)
        /// <summary>
        /// Initialises a new instance of the <see cref="LineRecordedData"/> class.
        /// </summary>
        public LineRecordedData()
        {
            // Leaves channel and event at 0 and every string and date at null.
            return;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="LineRecordedData"/> class.
        /// </summary>
        /// <param name="dataLine"></param>
        public LineRecordedData(String dataLine)
        {
            // Spaces and tabs both separate fields, and runs of them count as one separator. For
            // example, "1 12 ClipA 01:02.500 01:05.000 00:02.500 OK" gives Channel 1, Event 12 and
            // State "OK". A null dataLine throws here.
            String[] fields = dataLine.Split(new Char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            String field;
            if (fields.Length > 0)
            {
                field = fields[0].Trim();
                // If parsing fails, TryParse writes 0, so a non-numeric channel reads as 0 rather
                // than failing.
                Int32.TryParse(field, out _channel);
            }
            if (fields.Length > 1)
            {
                field = fields[1].Trim();
                Int32.TryParse(field, out _event);
            }
            if (fields.Length > 2)
            {
                // A clip name containing a space or tab splits into extra fields and shifts every
                // later value one place along.
                _clipName = fields[2].Trim();
            }
            if (fields.Length > 3)
            {
                _startTime = fields[3].Trim();
            }
            if (fields.Length > 4)
            {
                _endTime = fields[4].Trim();
            }
            if (fields.Length > 5)
            {
                _duration = fields[5].Trim();
            }
            if (fields.Length > 6)
            {
                _state = fields[6].Trim();
            }
            // If the line has fewer than four or five fields, the time texts stay null and the
            // matching DateTime values are null.
            _startDateTime = this.GetDateTime(_startTime);
            _endDateTime = this.GetDateTime(_endTime);
        }
        #endregion // Constructor(s)

        #region Properties
        /// <summary>
        /// Gets or sets the recorded dialogues channel number.
        /// </summary>
        public int Channel
        {
            get { return _channel; }
            set { _channel = value; }
        }

        /// <summary>
        /// Gets or sets the recorded dialogues event number.
        /// </summary>
        public int Event
        {
            get { return _event; }
            set { _event = value; }
        }

        public String ClipName
        {
            get { return _clipName; }
            set { _clipName = value; }
        }

        public DateTime? StartDateTime
        {
            get { return _startDateTime; }
        }

        public String StartTime
        {
            get { return _startTime; }
        }

        public DateTime? EndDateTime
        {
            get { return _endDateTime; }
        }

        public String EndTime
        {
            get { return _endTime; }
        }

        public String Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        public String State
        {
            get { return _state; }
            set { _state = value; }
        }
        #endregion // Properties

        private DateTime? GetDateTime(String s)
        {
            if (null == s)
            {
                return null;
            }

            DateTimeStyles dtStyles = (DateTimeStyles.AllowWhiteSpaces);
            // Both formats take minutes, seconds and milliseconds. The single-digit minute form
            // accepts "1:02.500" as well as "01:02.500".
            String[] formats = {"mm:ss.fff", "m:ss.fff"};
            DateTime datetime;
            // The null provider means the current culture is used. Text in any other shape yields
            // null instead of an exception.
            if (!DateTime.TryParseExact(s, formats, null, dtStyles, out datetime))
            {
                return null;
            }
            return datetime;
        }
    }

} // LORVIVIO.Text.Model namespace
