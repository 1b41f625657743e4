/*
 * Supplies fixed sample rows for a report. Item holds five strings behind plain get/set
 * properties, and DS1.GetLists builds a fresh two-item list on each call, so a caller can change
 * the returned list or items without affecting later calls.
 */
namespace LorreTro.Reporting.Plugin
{
    using System.Collections.Generic;

    /// <summary>
    /// Each property reads and writes only its own backing field with no checks, so any value may
    /// be null, empty or any text.
    /// </summary>
    public class Item
    {
        private string s1Value;
        private string s2Value;
        private string s3Value;
        private string s4Value;
        private string s5Value;
        public string s1
        {
            get
            {
                return this.s1Value;
            }

            set
            {
                this.s1Value = value;
            }
        }

        public string s2
        {
            get
            {
                return this.s2Value;
            }

            set
            {
                this.s2Value = value;
            }
        }

        public string s3
        {
            get
            {
                return this.s3Value;
            }

            set
            {
                this.s3Value = value;
            }
        }

        public string s4
        {
            get
            {
                return this.s4Value;
            }

            set
            {
                this.s4Value = value;
            }
        }

        public string s5
        {
            get
            {
                return this.s5Value;
            }

            set
            {
                this.s5Value = value;
            }
        }
    }

    public class DS1
    {
        public List<Item> GetLists()
        {
            // Values are stored as text, so string ordering puts "11" before "2".
            return new List<Item>()
            {
                new Item() { s1 = "1", s2 = "2", s3 = "4", s4 = "8", s5 = "16" },
                new Item() { s1 = "3", s2 = "5", s3 = "7", s4 = "11", s5 = "13" }
            };
        }
    }

}
