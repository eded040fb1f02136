/*
 * Recognises bookmark names that have a meaning of their own: the fixed names for job and customer
 * data, and data-function names built from a function, a unit, a channel number and an optional
 * WHERE part. TryParse splits the name on underscores and finds the matching entry in functions.
 * For data functions it also checks the part count and the channel numbers before handing back a
 * filled SpecialBookmarkType.
 */
using System;
using System.Collections.Generic;
using dct;

namespace dmslib
{
    // Word bookmark names with a meaning of their own. Fixed names (JOB_START …) and data functions
    // written as FUNCTION_Unit_Channel[_WHERE_Unit_Channel], e.g. MAX_DC_2 or AVG_COM1_3_WHERE_COM1_1
    // (channel numbers 1-based; the WHERE channel limits the rows, see DB.GetValue).
    public class SpecialBookmarks
    {
        public const string JOB_START = "JobStart";
        public const string JOB_END = "JobEnd";
        public const string JOB_NAME = "JobName";
        public const string CUSTOMER_NAME = "CustomerName";
        public const string CUSTOMER_ADDRESS = "CustomerAddress";
        public const string CUSTOMER_CONTACTS = "CustomerContacts";
        public const string WHERE = "WHERE";

        public class FunctionType
        {
            public string Key;
            public bool CanEdit;
            public bool IsSQLQuery;
            public bool CanBeProperty;
        }

        public class SpecialBookmarkType
        {
            public FunctionType Function;
            public string Unit1;
            public string Unit2;
            public int ChannelNumber1;
            public int ChannelNumber2;
            public bool Where;
        }

        private readonly LngDictionary dictionary;
        /// <summary>
        /// Fixed names are matched against the whole name and data functions against the part
        /// before the first underscore; the keys are unique, so the order of this list doesn't
        /// change the result.
        /// </summary>
        private readonly List<FunctionType> functions = new List<FunctionType>
        {
            new FunctionType { Key = JOB_START, CanEdit = true, CanBeProperty = true },
            new FunctionType { Key = JOB_END, CanEdit = true, CanBeProperty = true },
            new FunctionType { Key = JOB_NAME },
            new FunctionType { Key = CUSTOMER_NAME, CanEdit = true, CanBeProperty = true },
            new FunctionType { Key = CUSTOMER_ADDRESS, CanEdit = true, CanBeProperty = true },
            new FunctionType { Key = CUSTOMER_CONTACTS, CanEdit = true, CanBeProperty = true },
            new FunctionType { Key = "MIN", IsSQLQuery = true },
            new FunctionType { Key = "MAX", IsSQLQuery = true },
            new FunctionType { Key = "AVG", IsSQLQuery = true },
            new FunctionType { Key = "FIRST", IsSQLQuery = true },
            new FunctionType { Key = "LAST", IsSQLQuery = true },
        };

        public SpecialBookmarks(LngDictionary dictionary)
        {
            this.dictionary = dictionary;
        }

        public bool CheckIfIsSpecialBookmark(string name)
        {
            SpecialBookmarkType bookmark = null;
            // Parses into a throwaway variable and keeps only the yes/no answer.
            return TryParse(name, ref bookmark);
        }

        // Sets bookmark when name is special; false (bookmark untouched) otherwise.
        public bool TryParse(string name, ref SpecialBookmarkType bookmark)
        {
            if (string.IsNullOrEmpty(name)) return false;
            string[] parts = name.Split('_');
            // Matching ignores case, so "max_DC_2" finds MAX and "jobstart" finds JobStart; a
            // fixed name followed by more parts matches nothing.
            FunctionType function = functions.Find(f => string.Equals(f.Key, f.IsSQLQuery ? parts[0] : name, StringComparison.OrdinalIgnoreCase));
            if (function == null) return false;
            // The result is built in a local variable and assigned only after every check passes.
            SpecialBookmarkType result = new SpecialBookmarkType { Function = function };
            if (function.IsSQLQuery)
            {
                // Three parts give the function, unit and channel, and six add WHERE, a unit and a
                // channel; "AVG_COM1_3_WHERE_COM1_1" splits into six, so a unit name that contains
                // an underscore breaks the count and fails.
                if (parts.Length != 3 && parts.Length != 6) return false;
                result.Unit1 = parts[1];
                // Channel numbers must parse and be at least 1, so "MAX_DC_0" fails.
                if (!int.TryParse(parts[2], out result.ChannelNumber1) || result.ChannelNumber1 < 1) return false;
                if (parts.Length == 6)
                {
                    if (!string.Equals(parts[3], WHERE, StringComparison.OrdinalIgnoreCase)) return false;
                    result.Where = true;
                    result.Unit2 = parts[4];
                    if (!int.TryParse(parts[5], out result.ChannelNumber2) || result.ChannelNumber2 < 1) return false;
                }
            }
            bookmark = result;
            return true;
        }
    }
}
