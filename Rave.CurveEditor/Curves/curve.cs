/*
 * Keeps a curve's colour, selection flag and ordered list of control points, accepting only points
 * whose Parent is this curve. Adding or inserting a point subscribes to its Dirty event, and
 * removing or clearing unsubscribes. As a result, edits to any held point, as well as changes to
 * the list itself, surface through the curve's single Dirty event.
 */
using rage.ToolLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor.Curves
{
    public class Curve : ICurve, INotifyPropertyChanged
    {
        #region Fields
        private bool m_isSelected;
        #endregion // Fields

        #region Events
        /// <summary>
        /// Fired when the object was modified and now requires to be saved to file.
        /// </summary>
        public event Action Dirty;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events

        #region Constructors
        public Curve(string color)
        {
            // A BindingList raises ListChanged for additions, removals and property changes of its
            // items, which CurveEvaluator listens to.
            this.ControlPoints = new BindingList<ControlPoint>();
            this.Color = color;
        }
        #endregion // Constructors
        private ICurveEvaluator parent;

        #region Properties
        public ICurveEvaluator Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                // Setting the same value again raises no notification.
                if (m_isSelected == value)
                    return;

                m_isSelected = value;
                PropertyChanged.Raise(this, "IsSelected");
            }
        }

        public BindingList<ControlPoint> ControlPoints
        {
            get { return controlPoints; }
            private set { controlPoints = value; }
        }

        public String Color
        {
            get { return color; }
            private set { color = value; }
        }
        #endregion // Properties

        #region Methods
        public void Add(ControlPoint controlPoint)
        {
            // A point built for another curve is ignored without error and no Dirty is raised.
            if(controlPoint.Parent == this)
            {
                controlPoint.Dirty += OnDirty;

                ControlPoints.Add(controlPoint);
                Dirty.Raise();
            }
        }

        public void Insert(Int32 index, ControlPoint controlPoint)
        {
            // The index must already name an existing slot, so an empty list accepts no insert and
            // appending at the end goes through Add instead; an out-of-range index is ignored
            // silently.
            if(controlPoint.Parent == this && index >= 0 && index < ControlPoints.Count)
            {
                controlPoint.Dirty += OnDirty;

                ControlPoints.Insert(index, controlPoint);
                Dirty.Raise();
            }
        }

        public void Remove(ControlPoint controlPoint)
        {
            if(controlPoint.Parent == this)
            {
                controlPoint.Dirty -= OnDirty;

                ControlPoints.Remove(controlPoint);
                Dirty.Raise();
            }
        }

        public void Clear()
        {
            // Handlers are detached before clearing so the removed points no longer drive this
            // curve's Dirty event.
            foreach(ControlPoint cp in ControlPoints)
            {
                cp.Dirty -= OnDirty;
            }
            ControlPoints.Clear();
            Dirty.Raise();
        }

        ///<summary>
        ///Passes a control point's modification on to listeners of this curve.
        ///</summary>
        private void OnDirty()
        {
            this.Dirty.Raise();
        }
        #endregion // Methods
        private BindingList<ControlPoint> controlPoints;
        private string color;
    } // Curve
} // Rave.CurveEditor.Curves namespace
