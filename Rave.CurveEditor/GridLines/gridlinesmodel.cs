/*
 * Builds the grid as two lists of line shapes spanning a given width and height, each split into
 * ten equal steps. Changing Height or Width to a new value rebuilds both lists before raising
 * SizeChanged, so listeners read the new lines.
 */
using rage.ToolLib;
using System;
using System.Collections.Generic;
using System.Windows.Shapes;

namespace Rave.CurveEditor.GridLines
{
    public class GridLinesModel : IGridLinesModel
    {
        #region Constants
        /// <summary>
        /// Number of intervals per direction; the loop runs from 0 to 10 inclusive, giving eleven
        /// lines each way including both edges.
        /// </summary>
        private const Double MARK_PERCENT = 10;
        #endregion // Constants

        #region Fields
        private Double m_height;
        private Double m_width;
        #endregion // Fields

        #region Events
        public event Action SizeChanged;
        #endregion // Events

        #region Constructor
        public GridLinesModel(Double height, Double width)
        {
            m_height = height;
            m_width = width;

            InitGridLines();
        }
        #endregion // Constructor

        #region Properties
        public IList<Line> HorizontalLines
        {
            get;
            private set;
        }

        public IList<Line> VerticalLines
        {
            get;
            private set;
        }

        public IList<Line> AllLines
        {
            get
            {
                // A new list is built on each call, horizontal lines first then vertical, so
                // changes to it do not affect the stored lists.
                List<Line> allLines = new List<Line>();
                allLines.AddRange(this.HorizontalLines);
                allLines.AddRange(this.VerticalLines);

                return allLines;
            }
        }

        public Double Height
        {
            get { return m_height; }
            set
            {
                // Assigning the current value does nothing, so no rebuild or event happens.
                if (m_height == value)
                    return;

                m_height = value;
                InitGridLines();

                SizeChanged.Raise();
            }
        }

        public Double Width
        {
            get { return m_width; }
            set
            {
                if (m_width == value)
                    return;

                m_width = value;
                InitGridLines();

                SizeChanged.Raise();
            }
        }      
        #endregion // Properties

        #region Methods
        private void InitGridLines()
        {
            // With a width of 500 the step is 50, so vertical lines sit at x = 0, 50, up to 500; a
            // zero width puts every vertical line at 0.
            Double widthMark = (m_width / MARK_PERCENT);
            Double heightMark = (m_height / MARK_PERCENT);

            this.HorizontalLines = new List<Line>();
            this.VerticalLines = new List<Line>();

            for (Int32 i = 0; i <= MARK_PERCENT; i++)
            {
                Line hLine = new Line { X1 = 0, Y1 = i * (heightMark), X2 = m_width, Y2 = i * (heightMark) };
                this.HorizontalLines.Add(hLine);

                Line vLine = new Line { X1 = i * widthMark, Y1 = 0, X2 = i * widthMark, Y2 = m_height };
                this.VerticalLines.Add(vLine);
            }
        }
        #endregion // Methods

    } // GridLinesModel
} // Rave.CurveEditor.GridLines
