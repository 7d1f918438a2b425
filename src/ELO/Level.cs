/*
 * Describes a level as an ordered list of LevelPart entries. Each part is either a literal Value
 * or a variable part, marked by a non-empty Typ guid, whose Value is filled in elsewhere.
 * GetEloValue joins the parts' trimmed and cut strings, or uses OneValue when UseOneValue is set,
 * and then normalizes the result. The two-argument overload also strips characters. ToString
 * instead renders a readable template with variable names in brackets plus cut ranges. Only
 * members marked DataMember are serialized, so OneValue and EloValue are not kept.
 */
using velneVo.ELO;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace velneVo.ELO
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(LevelPart))]
    [KnownType(typeof(List<LevelPart>))]
    public class Level
    {
        const string DEFAULT_VALUE = "Sonstiges";

        public Level()
        { 
            LevelParts = new List<LevelPart>();                
        }

        [DataMember]
        public List<LevelPart> LevelParts { get; set; }
        public int PartsCount { get { return LevelParts.Count; } }
        /// <summary>
        /// Only the first part is checked: it must exist and either be a variable part or carry a
        /// non-empty literal.
        /// </summary>
        public bool IsConfigured { get { return LevelParts.Count > 0 && LevelParts[0] != null && (!string.IsNullOrEmpty(LevelParts[0].Value) || LevelParts[0].TypIsVar); } }
        [DataMember]
        public Mask Mask { get; set; }
        public bool UseMask { get { return Mask != null; } }
        [DataMember]
        public bool UseOneValue { get; set; }
        public string OneValue { get; set; }

        public void Clear()
        {
            LevelParts.Clear();
        }

        public void DeleteLevelPart(int pos)
        {
            if (pos < 0 || pos > LevelParts.Count - 1) return;
            LevelParts.RemoveAt(pos);
        }

        public LevelPart AppendLevelPart()
        {
            var levelPart = new LevelPart();
            LevelParts.Add(levelPart);
            return levelPart;
        }

        public LevelPart GetLevelPart(int index)
        {
            if (index < 0 || index > LevelParts.Count - 1) return null;
            return LevelParts[index];
        }

        public string GetEloValue(bool fullOnly)
        {
            string levelValue = string.Empty;
            bool fullTyp = true;
            if (!UseOneValue)
            {
                foreach (var levelPart in LevelParts)
                {
                    string partValue = levelPart.GetPartString();
                    levelValue += partValue;

                    // A variable part that yields only whitespace marks the value incomplete;
                    // literal parts never do, and OneValue always counts as complete.
                    if (levelPart.TypIsVar && string.IsNullOrWhiteSpace(partValue)) fullTyp = false;
                }
            }
            else
                levelValue = OneValue;

            // With fullOnly, an incomplete value is returned as empty rather than partly filled.
            if(!fullTyp & fullOnly) return string.Empty;

            // Pipes become slashes and outer spaces go, e.g. " A|B " becomes "A/B".
            levelValue = levelValue.Replace('|', '/').Trim();

            // A single-character result is upper-cased, e.g. "x" becomes "X".
            if (levelValue.Length == 1)
                levelValue = levelValue.ToUpperInvariant();

            // The "Sonstiges" fallback applies only when fullOnly is false; with fullOnly an empty
            // value stays empty.
            if (levelValue.Equals(string.Empty) && !fullOnly)
                return DEFAULT_VALUE;

            return levelValue; 
        }

        public string GetEloValue(bool fullOnly, bool filter)
        {
            var levelValue = GetEloValue(fullOnly);
            // Removes / : * ? " < > |, so a value such as "A/B" turns into "AB".
            return Regex.Replace(levelValue, @"[\/:*?\""<>|]", string.Empty);
        }

        public override string ToString()
        {
            string name = string.Empty;
            if (!UseOneValue)
            {
                // Null parts are skipped here, unlike in GetEloValue.
                foreach (LevelPart part in LevelParts)
                    if (part != null)
                        name += part.ToString();
            }
            else
                name = OneValue;
            return name.Trim();
        }
    }
    [DataContract(Namespace = "")]
    [KnownType(typeof(string))]
    [KnownType(typeof(Guid))]
    [KnownType(typeof(int))]
    public class LevelPart
    {
        [DataMember]
        public string CobraName { get; set; }
        [DataMember]
        public string Value { get; set; }
        [DataMember]
        public Guid Typ { get; set; }
        [DataMember]
        public int CutStart { get; set; }
        [DataMember]
        public int CutEnd { get; set; }

        [DataMember]
        public string CobraLogicalName { get; set; }

        public string EloValue { get; set; }
        public bool TypIsVar { get { return ! Typ.Equals(Guid.Empty); } }
        public override string ToString()
        {
            string result = TypIsVar ? string.Format("[{0}]", CobraName) : Value;
            // The cut range is appended only when both bounds lie in 0..int.MaxValue-1. CutStart
            // is shown one-based, so CutStart 0 and CutEnd 5 render as "[1,5]".
            if (0 <= CutStart && CutStart < int.MaxValue && 0 <= CutEnd && CutEnd < int.MaxValue)
                result += string.Format("[{0},{1}]", CutStart +1, CutEnd);
            return result;
        }

        public string GetPartString()
        {
            // Variable values are trimmed before cutting; literal values keep their spaces.
            string name = TypIsVar ? Value.Trim() : Value;
            if (!String.IsNullOrWhiteSpace(name) && !(CutStart < 0))
            {
                // A blank value or a negative CutStart skips cutting entirely, and a start at or
                // past the end empties the value.
                if (CutStart >= name.Length) name = string.Empty;
                else
                {
                    // If CutEnd is not positive, nothing is cut, even when CutStart is above zero.
                    if (CutEnd > 0)
                    {
                        // CutEnd works as a length. For "Hamburg" with CutStart 2, CutEnd 3 gives
                        // "mbu", and CutEnd 10 runs past the end and gives "mburg".
                        if (CutStart + CutEnd > name.Length) name = name.Substring(CutStart);
                        else name = name.Substring(CutStart, CutEnd);
                    }
                }
            }
            return name;
        }
    }
}
