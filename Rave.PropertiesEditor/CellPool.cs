/*
 * Maps each CellType to a new grid cell. Every call returns a new instance; nothing is kept or
 * reused.
 */
using System;
using System.Windows.Forms;
using Rave.PropertiesEditor.CustomNodes;

namespace Rave.PropertiesEditor
{
    /// <summary>
    /// Makes the grid cell of each kind of field. Bank references get wave reference cells (their
    /// units tell them apart).
    /// </summary>
    public static class CellPool
    {
        public static DataGridViewCell GetCell(CellType type)
        {
            switch (type)
            {
                case CellType.CATEGORYREF:
                    return new ctrlCategoryRefCell();
                case CellType.CHECKBOX:
                    return new ctrlCheckBoxCell();
                case CellType.ENUM:
                    return new ctrlEnumCell();
                case CellType.EXPOSE:
                    return new ctrlExposeCell();
                case CellType.NUMERIC:
                    return new ctrlNumericCell();
                case CellType.OBJECTREF:
                    return new ctrlObjectRefCell();
                case CellType.OVERRIDE:
                    return new ctrlOverrideParentCell();
                case CellType.PARENTVALUE:
                    return new ctrlParentValueCell();
                case CellType.ROLLOFF:
                    return new ctrlRollOffCurveCell();
                case CellType.SLIDER:
                    return new ctrlSliderCell();
                case CellType.TEXT:
                    return new ctrlTextCell();
                case CellType.VARREF:
                    return new ctrlVariableRefCell();
                case CellType.WAVEREF:
                // Both kinds share the wave reference cell.
                case CellType.BANKREF:
                    return new ctrlWaveRefCell();
                default:
                    // Any CellType without a case, including one added later, throws here with the
                    // type in the message.
                    throw new ArgumentException("No cell for " + type);
            }
        }
    }
}
