/*
 * Reads and writes a phase profile as a text file: dwell= and idle= lines in seconds, a length=
 * line, then one number per line for up to 100 profile entries. ImportProfile fills the public
 * fields, keeping earlier values when a setting is out of its limits and warning with a fallback
 * when a setting does not parse. ExportProfile writes the same layout back, turning the
 * millisecond fields into seconds, so its output can be read by ImportProfile.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Globalization;

namespace WelvaNia
{
    class ProfileIO
    {
        /// <summary>
        /// ImportProfile fills these entries in file order; ExportProfile writes the first
        /// ProfileLength of them.
        /// </summary>
        public float[] Profile = new float[100];
        /// <summary>
        /// DwellTime and IdleTime are in milliseconds while the file holds seconds, e.g. dwell=0.25
        /// is stored as 250.
        /// </summary>
        public UInt32 DwellTime;
        public UInt32 IdleTime;
        public UInt32 ProfileLength;

        public bool ImportProfile(string filename, float max_phase_angle, UInt32 max_idle, UInt32 max_dwell)
        {
            // Opening the file throws if it is missing or unreadable; no exception is caught here.
            using (StreamReader reader = File.OpenText(filename))
            {
                String line = "";

                double dwell_time;
                double idle_time;
                double profile_length;
                double profile_value;

                UInt32 profile_index = 0;

                // Lines are matched by prefix after trimming, so "Dwell = 0.5" and "dwelltime=0.5"
                // both count as dwell; any other line, including a blank one, is taken as a
                // profile value.
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    string[] delimiters = { "=" };
                    string[] parts;
                    bool convert_result;

                    if(line.StartsWith("dwell", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // A "dwell" line with no '=' yields a single part, which does not parse.
                        // Numbers are read with '.' decimals, as ExportProfile writes them.
                        parts = line.Split(delimiters, 2, StringSplitOptions.None);
                        convert_result = Double.TryParse(parts[parts.Length - 1], NumberStyles.Float | NumberStyles.AllowThousands,
                            CultureInfo.InvariantCulture, out dwell_time);
                        // Must be above zero and below max_dwell milliseconds, e.g. max_dwell 5000
                        // accepts up to just under 5.0 s; other values leave DwellTime unchanged
                        // with no warning.
                        if (dwell_time > 0 && dwell_time < (max_dwell / 1000.0))
                        {
                            // The cast truncates, so 0.0125 s becomes 12 ms.
                            DwellTime = (UInt32)(dwell_time * 1000);
                        }
                        if (!convert_result)
                        {
                            MessageBox.Show("Unable to read or invalid Profile Dwell Time ", "Loading Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // A failed parse leaves dwell_time at 0, so the check above skipped it
                            // and this 1 ms fallback applies.
                            DwellTime = 1;
                        }
                    }
                    else if(line.StartsWith("idle", StringComparison.InvariantCultureIgnoreCase))
                    {
                        parts = line.Split(delimiters, 2, StringSplitOptions.None);
                        convert_result = Double.TryParse(parts[parts.Length - 1], NumberStyles.Float | NumberStyles.AllowThousands,
                            CultureInfo.InvariantCulture, out idle_time);
                        // Same rule as dwell, against max_idle; a parse failure falls back to 0 ms
                        // instead.
                        if (idle_time > 0 && idle_time < (max_idle / 1000.0))
                        {
                            IdleTime = (UInt32)(idle_time * 1000);
                        }
                        if (!convert_result)
                        {
                            MessageBox.Show("Unable to read or invalid Profile Idle Time ", "Loading Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            IdleTime = 0;
                        }
                    }
                    else if (line.StartsWith("length", StringComparison.InvariantCultureIgnoreCase))
                    {
                       
                        parts = line.Split(delimiters, 2, StringSplitOptions.None);
                        convert_result = Double.TryParse(parts[parts.Length - 1], NumberStyles.Float | NumberStyles.AllowThousands,
                            CultureInfo.InvariantCulture, out profile_length);
                        // Fractions are cut, so 2.9 becomes 2 and 0.5 becomes 0; values outside
                        // the limits leave ProfileLength unchanged.
                        if (profile_length > 0 && profile_length <= 100)
                        {
                            ProfileLength = (UInt32)profile_length;
                        }
                        if (!convert_result)
                        {
                            MessageBox.Show("Unable to read or invalid Profile Length ", "Loading Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // On a parse failure the length falls back to the full 100 entries.
                            ProfileLength = 100;
                        }
                    }
                    else
                    {
                        // The whole trimmed line is parsed, so text after a number, such as "12
                        // deg", makes it unreadable.
                        convert_result = Double.TryParse(line, NumberStyles.Float | NumberStyles.AllowThousands,
                            CultureInfo.InvariantCulture, out profile_value);
                        if(!convert_result)
                        {
                            MessageBox.Show("Unable to read Profile Entry ", "Loading Profile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else
                        {
                            // Values are clamped to 0..max_phase_angle rather than rejected.
                            if(profile_value<0.0)
                            {
                                profile_value = 0.0;
                            }
                            if(profile_value> max_phase_angle)
                            {
                                profile_value = max_phase_angle;
                            }
                            // Entries past the hundredth are dropped with no warning, and the
                            // count read is not compared with ProfileLength.
                            if (profile_index >= 0 && profile_index < 100) //bounding check
                            {
                                Profile[profile_index] = (float)profile_value;
                                profile_index++;
                            }
                        }
                    } 
                }
            }
            // Returns true whenever no exception is thrown, even after warnings.
            return true;
        }

        public bool ExportProfile(string filename)
        {
            UInt32 i;
            float dwell_in_s;
            float idle_in_s;

            // File.Create replaces an existing file; the writer below owns the stream and closes
            // it at the end of the using block.
            Stream s = File.Create(filename);
             
            // E.g. 250 ms becomes 0.25, written as 0.250 under F3.
            dwell_in_s = DwellTime / 1000.0f;
            idle_in_s = IdleTime / 1000.0f;
          
            using (StreamWriter writer = new StreamWriter(s))
            {
                // Invariant culture keeps '.' as the decimal mark, as ImportProfile reads it.
                writer.WriteLine("dwell=" + dwell_in_s.ToString("F3", CultureInfo.InvariantCulture));
                writer.WriteLine("idle=" + idle_in_s.ToString("F3", CultureInfo.InvariantCulture));
                writer.WriteLine("length=" + ProfileLength.ToString("F0", CultureInfo.InvariantCulture));

                // Each entry is written with one decimal, so 12.34 becomes 12.3 and a reread loses
                // the second decimal.
                for (i = 0; i < ProfileLength; i++)
                {
                    writer.WriteLine(Profile[i].ToString("F1", CultureInfo.InvariantCulture));
                }
            }

            return true;
        }
    }


}
