/*
 * Builds one Ini per file matching the mask in the current directory and fills its section objects
 * by reflection. A [Name] header selects the Ini property of that name, and each key=value line
 * sets the section property of that key, converted with the invariant culture. Lines inside
 * skipped sections are not checked. Any failing line stops the whole read with an exception naming
 * the file and its 1-based line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NetWiCoLib
{
    /// <summary>Konfigurace jedné konexe načtená z jednoho INI souboru.</summary>
    public class Ini
    {
        public NetworkSection Network { get; } = new();
        public OutputSection Output { get; } = new();

        /// <summary>Sekce [Network]: váha a její server NetWiCo.</summary>
        public class NetworkSection
        {
            public String NetName { get; set; } = "";
            public uint NetId { get; set; }
            public String ServerIpAddress { get; set; } = "";
            public int ServerUdpPort { get; set; }
        }

        /// <summary>Sekce [Output]: datový soubor.</summary>
        public class OutputSection
        {
            public String File { get; set; } = "";
            public int ValuesInFileCount { get; set; } = 1;
            public int ValuesInFileIndex { get; set; }
            public String FullDateTimePattern { get; set; } = "";
        }
    }

    /// <summary>Načte konexe z INI souborů aktuálního adresáře.</summary>
    public class IniReader
    {
        public List<Ini> Data { get; } = new();

        public void ReadFromIniFiles(String pattern, String sectionsToSkip)
        {
            String[] files = Directory.GetFiles(".", pattern, new EnumerationOptions { MatchType = MatchType.Simple });
            if (files.Length == 0)
                throw new IniFileNotFoundException(pattern);
            // Names are compared exactly and case-sensitively with the header text inside the
            // brackets.
            String[] skipped = sectionsToSkip.Split(',', StringSplitOptions.TrimEntries);

            foreach (String file in files)
            {
                Ini ini = new Ini();
                // Stays null until the first header, so a key line before any header throws and is
                // reported as a parse error.
                Object section = null;
                Boolean skipping = false;
                String[] lines = File.ReadAllLines(file);
                for (int i = 0; i < lines.Length; i++)
                {
                    String line = lines[i].Trim();
                    try
                    {
                        if (line.StartsWith("["))
                        {
                            // GetProperty is case-sensitive here, so an unknown header such as
                            // [Display] gives null and GetValue throws.
                            String name = line.Trim('[', ']');
                            skipping = skipped.Contains(name);
                            section = skipping ? null : typeof(Ini).GetProperty(name).GetValue(ini);
                        }
                        else if (line.Length > 0 && !line.StartsWith(";") && !skipping)
                        {
                            // Splits at the first '=' only, so a value may itself contain '='; a
                            // line without '=' yields one part, and reading pair[1] throws.
                            String[] pair = line.Split('=', 2, StringSplitOptions.TrimEntries);
                            PropertyInfo key = section.GetType().GetProperty(pair[0]);
                            // An unknown key gives a null PropertyInfo, and text that does not fit
                            // the type fails, e.g. "abc" for the uint NetId.
                            key.SetValue(section, Convert.ChangeType(pair[1], key.PropertyType, CultureInfo.InvariantCulture));
                        }
                    }
                    catch
                    {
                        throw new IniFileParseException(Path.GetFileName(file), i + 1);
                    }
                }
                Data.Add(ini);
            }
        }
    }

    /// <summary>Chybný řádek v INI souboru.</summary>
    public class IniFileParseException : Exception
    {
        public IniFileParseException(String file, int line) : base($"Chyba v souboru {file} na řádku {line}.") { }
    }

    /// <summary>Žádný INI soubor neodpovídá masce.</summary>
    public class IniFileNotFoundException : Exception
    {
        public IniFileNotFoundException(String pattern) : base($"Nenalezen žádný konfigurační soubor {pattern}.") { }
    }
}
