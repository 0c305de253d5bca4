/*
 * Holds a 38-by-9 float calibration table with a current row number and a row count, for import
 * and export calls.
 */
using System;
using System.Windows.Forms;
using WelvaNia;

namespace WelvaNia
{
    class CalTableIO
    {
        public float[,] CalTableRows = new float[38, 9];
        public UInt32 RowNumber;
        public UInt32 NumRows;

        public bool ImportCalTable(string filename, float max_calvalue, UInt32 num_rows)
        {
            return true;
        }


        public bool ExportCalTable(string filename)
        {
            return true;
        }
      
    }
}
