/*
 * Tests whether an attribute-table row matches an address. The key, prefix, street name and suffix
 * are compared as text, then StreetNumber is checked against the row's left and right from/to
 * house-number ranges and their odd/even structure. For a row, the number's relative position
 * along a range can also be computed. Fields ending in "Field" name table columns read through
 * AbstractAttrTable, while the other strings and StreetNumber hold the address being sought; a
 * column name left empty is not read.
 */
using System;

namespace valneza
{
    public class GeocodingAddress
    {
        // Enumerations
        public enum HouseNumberStructures
        {
            /// <summary>
            /// These numbers are what the structure columns hold; the table values are converted to
            /// int and compared with them.
            /// </summary>
            hnNone = 0,
            hnNoNumbers = 1,
            hnEven = 2,
            hnOdd = 3,
            hnMixed = 4,
            hnIrregular = 5
        }
        public enum CaseMatchingMethods
        {
            cmCaseSensitive = 0,
            cmInsensitive = 1
        }
        public enum PartialKeyMethods
        {
            pkFull = 0,
            pkPartial = 1
        }

        // Data members
        public bool PopulateCoordinates = true;
        public string KeyField = "";
        public string KeyValue = "";
        public string LeftStreetNumberFromField = "";
        public string LeftStreetNumberToField = "";
        public string RightStreetNumberFromField = "";
        public string RightStreetNumberToField = "";
        public string StreetNameField = "";
        public string StreetName = "";
        public string StreetPrefixField = "";
        public string StreetPrefix = "";
        public string StreetSuffixField = "";
        public string StreetSuffix = "";
        public string LeftHouseNumberStructureField = "";
        public string RightHouseNumberStructureField = "";
        public HouseNumberStructures LeftHouseNumberStructure = HouseNumberStructures.hnOdd;
        public HouseNumberStructures RightHouseNumberStructure = HouseNumberStructures.hnEven;
        public int StreetNumber = 0;
        /// <summary>
        /// By default, matching is case-insensitive and needs the whole value to match.
        /// </summary>
        public CaseMatchingMethods CaseMatching = CaseMatchingMethods.cmInsensitive;
        public PartialKeyMethods PartialKey = PartialKeyMethods.pkFull;

        // Constructors
        public GeocodingAddress()
        {
            ;
        }

        // Methods

        public bool isKeyMatch(string key, string value)
        {
            // An empty key matches any value, so an unset prefix, suffix or key puts no limit on
            // the match.
            if (key.Length == 0)
                return true;


            if (PartialKey == PartialKeyMethods.pkFull)
            {
                if (CaseMatching == CaseMatchingMethods.cmCaseSensitive)
                {
                    if (value.CompareTo(key) == 0)
                        return true;
                }
                else
                {
                    if (value.ToLower().CompareTo(key.ToLower()) == 0)
                        return true;
                }
            }
            else
            {
                // Partial matching needs the value to begin with the key: "Main" matches "MAIN ST"
                // when case is ignored, and any value shorter than the key fails.
                int len = key.Length;
                if (CaseMatching == CaseMatchingMethods.cmCaseSensitive)
                {
                    if (value.Length >= len && value.Substring(0, len).CompareTo(key) == 0)
                        return true;
                }
                else
                {
                    if (value.Length >= len && value.Substring(0, len).ToLower().CompareTo(key.ToLower()) == 0)
                        return true;
                }
            }
            return false;
        }
        public bool isKeyMatch(string value)
        {
            return (isKeyMatch(KeyValue, value));
        }

        /// <summary>
        /// The text checks run in order and stop at the first mismatch; only a row that passes all
        /// four reaches the house-number test.
        /// </summary>
        public bool isStreetNumberMatch(AbstractAttrTable attrtable)
        {
            if (isKeyMatch(KeyValue, attrtable.getFieldValue(KeyField)) == false)
                return false;
            
            if (isKeyMatch(StreetPrefix, attrtable.getFieldValue(StreetPrefixField)) == false)
                return false;

            if (isKeyMatch(StreetName, attrtable.getFieldValue(StreetNameField)) == false)
                return false;

            if (isKeyMatch(StreetSuffix, attrtable.getFieldValue(StreetSuffixField)) == false)
                return false;
            
            return checkStreetNumbers(attrtable);
        }

        /// <summary>
        /// Range ends whose column is not named stay at ±9e99, which leaves that end open. A
        /// structure with no column stays 0 (hnNone), so for that side only the range is tested.
        /// </summary>
        private bool checkStreetNumbers(AbstractAttrTable table)
        {
            double lnf, lnt, rnf, rnt;
            lnf = -9e99;
            lnt = 9e99;
            rnf = -9e99;
            rnt = 9e99;
            int left_hnstruct = 0;
            int right_hnstruct = 0;

            if (LeftStreetNumberFromField.Length > 0)
                lnf = table.getDoubleValue(LeftStreetNumberFromField);

            if (LeftStreetNumberToField.Length > 0)
                lnt = table.getDoubleValue(LeftStreetNumberToField);

            if (RightStreetNumberFromField.Length > 0)
                rnf = table.getDoubleValue(RightStreetNumberFromField);

            if (RightStreetNumberToField.Length > 0)
                rnt = table.getDoubleValue(RightStreetNumberToField);

            // When only the left structure column is named, a miss on the left rejects the row;
            // when both are named, a miss on one side is not final.
            if (LeftHouseNumberStructureField.Length > 0)
            {
                left_hnstruct = Convert.ToInt32(table.getDoubleValue(LeftHouseNumberStructureField));
                if (isInNumbers(lnf, lnt, left_hnstruct) == 0 && RightHouseNumberStructureField.Length == 0)
                    return false;
            }

            if (RightHouseNumberStructureField.Length > 0)
            {
                right_hnstruct = Convert.ToInt32(table.getDoubleValue(RightHouseNumberStructureField));
                if (isInNumbers(rnf, rnt, right_hnstruct) == 0 && LeftHouseNumberStructureField.Length == 0)
                    return false;
            }

            // isInNumbers returns 1 for a match, 0 for no match and 2 when a bound is -1; only 1
            // accepts. With left 1–99 odd, right 2–100 even and StreetNumber 42, the left side
            // gives 0 because 42 is even, and the right side gives 1, so the row matches.
            if (isInNumbers(lnf, lnt, left_hnstruct) == 1)
                return true;

            if (isInNumbers(rnf, rnt, right_hnstruct) == 1)
                return true;

            return false;
        }
        /// <summary>
        /// Bounds are inclusive and may run in either direction: from 100 to 2 with number 50 takes
        /// the else branch and passes. A range that passes is then filtered by parity for even and
        /// odd structures; every other structure accepts any number in range.
        /// </summary>
        private int isInNumbers(double nfrom, double nto, int lrstruct)
        {
            if (lrstruct == (int)HouseNumberStructures.hnNoNumbers)
                return 0;

            // missing data
            if (nfrom == -1.0 || nto == -1.0)
                return 2;

            if (nfrom < nto)
            {
                if (StreetNumber > nto || StreetNumber < nfrom)
                    return 0;
            }
            else
            {
                if (StreetNumber < nto || StreetNumber > nfrom)
                    return 0;
            }

            if (lrstruct == (int)HouseNumberStructures.hnEven)
            {
                if (StreetNumber % 2 == 0)
                    return 1;
                else
                    return 0;
            }
            else if (lrstruct == (int)HouseNumberStructures.hnOdd)
            {
                if (StreetNumber % 2 == 1)
                    return 1;
                else
                    return 0;
            }
            else
                return 1;
        }

        /// <summary>
        /// The fraction is (StreetNumber - from) / (to - from); from 1 to 99 with number 50 gives
        /// 49/98 = 0.5. The side whose parity structure fits the number is returned. If neither
        /// fits, the two fractions are averaged, and a side without a structure column counts as 0.
        /// A table read or conversion that throws gives 0.0.
        /// </summary>
        public double getStreetNumberLengthFraction(AbstractAttrTable table)
        {
            double lnf, lnt, rnf, rnt;
            lnf = -9e99;
            lnt = 9e99;
            rnf = -9e99;
            rnt = 9e99;

            double leftfraction = 0.0;
            double rightfraction = 0.0;
            double returnfraction = 0.0;

            int left_hnstruct = 0;
            int right_hnstruct = 0;

            try
            {
                if (LeftStreetNumberFromField.Length > 0)
                    lnf = table.getDoubleValue(LeftStreetNumberFromField);

                if (LeftStreetNumberToField.Length > 0)
                    lnt = table.getDoubleValue(LeftStreetNumberToField);

                if (RightStreetNumberFromField.Length > 0)
                    rnf = table.getDoubleValue(RightStreetNumberFromField);

                if (RightStreetNumberToField.Length > 0)
                    rnt = table.getDoubleValue(RightStreetNumberToField);

                if (LeftHouseNumberStructureField.Length > 0)
                {
                    left_hnstruct = Convert.ToInt32(table.getDoubleValue(LeftHouseNumberStructureField));
                    if (left_hnstruct != (int)HouseNumberStructures.hnNoNumbers)
                        leftfraction = (StreetNumber - lnf) / (lnt - lnf);
                }

                if (RightHouseNumberStructureField.Length > 0)
                {
                    right_hnstruct = Convert.ToInt32(table.getDoubleValue(RightHouseNumberStructureField));
                    if (right_hnstruct != (int)HouseNumberStructures.hnNoNumbers)
                        rightfraction = (StreetNumber - rnf) / (rnt - rnf);
                }

                if (left_hnstruct == (int)HouseNumberStructures.hnEven && StreetNumber % 2 == 0)
                    return leftfraction;

                if (left_hnstruct == (int)HouseNumberStructures.hnOdd && StreetNumber % 2 == 1)
                    return leftfraction;

                if (right_hnstruct == (int)HouseNumberStructures.hnEven && StreetNumber % 2 == 0)
                    return rightfraction;

                if (right_hnstruct == (int)HouseNumberStructures.hnOdd && StreetNumber % 2 == 1)
                    return rightfraction;

                return (rightfraction + leftfraction) / 2;
            }
            catch (Exception)
            {
                return returnfraction;
            }
        }
    }
}
