/*
 * Hands out colour names from a fixed pool of sixteen, marking each as taken until it is released,
 * so curves shown together can get distinct colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rave.CurveEditor.Curves
{
    public class CurveColors
    {
        #region Fields
        private readonly Dictionary<String, Boolean> m_colors;
        #endregion

        public CurveColors()
        {
            m_colors = new Dictionary<String, Boolean>(16) { { "Orange", false }, 
                { "LightSteelBlue", false }, 
                { "LimeGreen", false }, 
                { "Plum", false }, 
                { "OrangeRed", false }, 
                { "Olive", false }, 
                { "BlueViolet", false }, 
                { "Gray", false }, 
                { "LightCoral", false }, 
                { "CornflowerBlue", false }, 
                { "Fuchsia", false }, 
                { "Peru", false }, 
                { "SeaGreen", false }, 
                { "Goldenrod", false }, 
                { "RoyalBlue", false },
                { "DarkTurquoise", false }};
        }

        #region Properties
        public Int32 MaxCurves
        {
            // Counts all colours in the pool, taken or free.
            get { return m_colors.Count; }
        }
        #endregion // Properties

        #region Methods
        public String AcquireColor()
        {
            try
            {
                // Picks the first free entry in the dictionary's enumeration; when none is free
                // First throws, and that is reported as running out of colours.
                var key = (from color in m_colors 
                               where color.Value == false select color.Key).First();
                m_colors[key] = true;
                return key;
            } 
            catch(Exception)
            {
                throw new ApplicationException("Ran out of unique colours - please increase the number of unique colours");
            }
        }

        public void ReleaseColor(String color)
        {
            // A name not in the pool is added as a new free entry, which also raises MaxCurves by
            // one; a null name throws.
            m_colors[color] = false;
        }
        #endregion // Methods
    } // CurveColors
} // Rave.CurveEditor.Curves namespace
