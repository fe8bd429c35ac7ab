using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LORVIVIO.Base.IO
{

    /// <summary>
    /// Options for IniFile.Save.
    /// </summary>
    public enum IniFileSaveOption
    {
        /// <summary>
        /// Write the file as it stands, in the encoding it was read with.
        /// </summary>
        None,
    }

    /// <summary>
    /// Windows-style ini file ("[section]" headers and "key=value" lines). Comments, blank lines
    /// and the order of the lines are kept; section and key names are matched ignoring case, as
    /// Windows does.
    /// </summary>
    public class IniFile
    {
        #region Member Data
        private readonly List<String> m_Lines = new List<String>();
        private Encoding m_Encoding = Encoding.Default;
        #endregion // Member Data

        #region Static Methods
        /// <summary>
        /// Load an ini file; a file that does not exist loads as an empty one, as the Windows
        /// profile functions treat it.
        /// </summary>
        public static IniFile Load(String path)
        {
            IniFile file = new IniFile();
            if (!File.Exists(path))
                return (file);

            using (StreamReader reader = new StreamReader(path, Encoding.Default, true))
            {
                String line;
                while (null != (line = reader.ReadLine()))
                    file.m_Lines.Add(line);
                file.m_Encoding = reader.CurrentEncoding;
            }
            return (file);
        }
        #endregion // Static Methods

        #region Public Methods
        /// <summary>
        /// Return a value; null when the section or key is not there.
        /// </summary>
        public String GetValue(String key, String section)
        {
            String value;
            return (this.GetValues(section).TryGetValue(key, out value) ? value : null);
        }

        /// <summary>
        /// Return the keys and values of a section, in file order (empty when there is none).
        /// </summary>
        public IDictionary<String, String> GetValues(String section)
        {
            IDictionary<String, String> values = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            int first, end;
            if (this.FindSection(section, out first, out end))
            {
                for (int i = first; i < end; ++i)
                {
                    String key, value;
                    if (ParseEntry(this.m_Lines[i], out key, out value) && !values.ContainsKey(key))
                        values.Add(key, value);
                }
            }
            return (values);
        }

        /// <summary>
        /// Set a value, adding the key (and the section) when missing.
        /// </summary>
        public void SetValue(String key, String section, String value)
        {
            String entry = String.Format("{0}={1}", key, value);
            int first, end;
            if (!this.FindSection(section, out first, out end))
            {
                if (this.m_Lines.Any() && !String.IsNullOrWhiteSpace(this.m_Lines.Last()))
                    this.m_Lines.Add(String.Empty);
                this.m_Lines.Add(String.Format("[{0}]", section));
                this.m_Lines.Add(entry);
                return;
            }

            int insertAt = first;
            for (int i = first; i < end; ++i)
            {
                String existingKey, existingValue;
                if (ParseEntry(this.m_Lines[i], out existingKey, out existingValue) &&
                    String.Equals(existingKey, key, StringComparison.OrdinalIgnoreCase))
                {
                    this.m_Lines[i] = entry;
                    return;
                }
                if (!String.IsNullOrWhiteSpace(this.m_Lines[i]))
                    insertAt = i + 1;
            }
            this.m_Lines.Insert(insertAt, entry);
        }

        /// <summary>
        /// Write the file.
        /// </summary>
        public void Save(String path, IniFileSaveOption option)
        {
            File.WriteAllLines(path, this.m_Lines, this.m_Encoding);
        }
        #endregion // Public Methods

        #region Private Methods
        /// <summary>
        /// Find the lines of a section: from the line after its header to the next header.
        /// </summary>
        private bool FindSection(String section, out int first, out int end)
        {
            first = end = -1;
            for (int i = 0; i < this.m_Lines.Count; ++i)
            {
                String line = this.m_Lines[i].Trim();
                if (!line.StartsWith("[") || !line.EndsWith("]"))
                    continue;
                if (first >= 0)
                {
                    end = i;
                    return (true);
                }
                if (String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    first = i + 1;
            }
            end = this.m_Lines.Count;
            return (first >= 0);
        }

        private static bool ParseEntry(String line, out String key, out String value)
        {
            key = value = null;
            String trimmed = line.Trim();
            int separator = trimmed.IndexOf('=');
            if (separator <= 0 || trimmed.StartsWith(";") || trimmed.StartsWith("#"))
                return (false);
            key = trimmed.Substring(0, separator).Trim();
            value = trimmed.Substring(separator + 1).Trim();
            return (true);
        }
        #endregion // Private Methods
    }

} // LORVIVIO.Base.IO namespace
