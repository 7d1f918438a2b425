/*
 * Defines a mask as a sparse array of MaskLine slots indexed by field number from 0 through
 * ELOController.MaxFieldNo, plus flags and search criteria. Slots stay null until IniMaskLine
 * creates them and return to null through ClearMaskLine. The indexer and MaskLineCount read this
 * array. Only DataMember properties are serialized, so search values such as the dates, Subject,
 * HiddenText and each MaskLine's Value are not kept. MaskEntry pairs a mask name with its id for
 * listing.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace velneVo.ELO
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(MaskLine))]
    [KnownType(typeof(int))]
    [KnownType(typeof(MaskLine[]))]
    public class Mask
    {
        public Mask()
        {
            Active = true;
            SearchWithEmptyData = true;
            DocDateField = null;
            // There is one slot per field number, so the length is MaxFieldNo + 1. Every slot
            // starts null, which MaskLineCount treats as unused.
            MaskLinesList = new MaskLine[ELOController.MaxFieldNo+1];
            for (int i = 0; i < MaskLinesList.Length; i++ )
            {
                MaskLinesList[i] = null;
            }
        }

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public MaskLine[] MaskLinesList { get; set; }
        [DataMember]
        public bool OverwriteData { get; set; }
        [DataMember]
        public bool SetToMultiIndex { get; set; }
        [DataMember]
        public bool NoChange { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public MaskLine DocDateField { get; set; }
        [DataMember]
        public MaskLine MemoField { get; set; }
        [DataMember]
        public bool Active { get; set; }
        [DataMember]
        public bool SearchWithEmptyData { get; set; }

        public MaskLine this[int index]
        {
            get
            {
                // An out-of-range index yields null, the same as an unused slot, so callers cannot
                // tell the two apart.
                if (index < 0 || index > MaskLinesList.Length - 1) return null;
                return MaskLinesList[index];
            }
        }

        public String HiddenText { get; set; }
        public String FileSuffix { get; set; }
        public DateTime ArcDateTo { get; set; }
        public DateTime ArcDate { get; set; }
        public DateTime DocDateTo { get; set; }
        public DateTime DocDate { get; set; }
        public String Subject { get; set; }
        public String[] FieldNames { get; set; }
        /// <summary>
        /// Memo text is written exactly when a MemoField is assigned.
        /// </summary>
        public bool WriteMemoText { get { return MemoField != null; } }

        /// <summary>
        /// Counts the occupied slots. Gaps are allowed, so lines at 1 and 5 give a count of 2, not
        /// 6.
        /// </summary>
        public int MaskLineCount
        {
            get
            {               
                int count = 0;
                foreach (var maskLine in MaskLinesList)
                {
                    if (maskLine != null)
                        count++;
                }
                return count;
            }
        }

        public void IniMaskLine(int position)
        {
            if (position < 0 || position > ELOController.MaxFieldNo) return;
            // An existing line is left alone, so a second call keeps the first MaskLine and its
            // settings.
            if (MaskLinesList[position] != null) return;
            MaskLinesList[position] = new MaskLine();
            return;
        }

        /// <summary>
        /// Positions out of range are ignored.
        /// </summary>
        public void ClearMaskLine(int position)
        {
            if (position < 0 || position > MaskLinesList.Length - 1) return;
            MaskLinesList[position] = null;
        }
    }

    class MaskEntry
    {
        public MaskEntry(string name, int id)
        {
            Name = name;
            ID = id;
        }

        public string Name { get; set; }

        public int ID { get; set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Orders entries by Name with String.CompareTo, in the shape of a Comparison delegate for
        /// List.Sort.
        /// </summary>
        public static int compare(MaskEntry mask, MaskEntry mask1)
        {
            return mask.Name.CompareTo(mask1.Name);
        }
    }
    [DataContract(Namespace = "")]
    [KnownType(typeof(int))]
    [KnownType(typeof(Guid))]
    public class MaskLine
    {
        [DataMember]
        public int AddressID { get; set; }
        [DataMember]
        public Guid KeywordID { get; set; }
        [DataMember]
        public string KeywordName { get; set; }
        [DataMember]
        public string LogicalKeywordName { get; set; }
        public string Value { get; set; }
    }
}
