/*
 * Holds a 1024-by-9 calibration data array, a 37-by-9 table array, a row count and a device type
 * string that starts as "none".
 */
using System;
using System.Windows.Forms;
using WelvaNia;

namespace WelvaNia
{
    class CalFileIO
    {
        public float[,] CalData = new float[1024, 9];
        public float[,] CalTableRows = new float[37, 9];
        public UInt32 NumRows;

        public string DevType = "none";

        public bool ImportCalDataFile(string filename, float max_calvalue, UInt32 num_rows)
        {
            return true;
        }


        public bool ExportCalTable(string filename)
        {
            return true;
        }

    }
}
