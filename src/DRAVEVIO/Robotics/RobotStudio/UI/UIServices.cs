/*
 * Compares strings in natural order, so digit runs compare by numeric value instead of character
 * by character. The static constructor builds two shared comparers once, one forward and one
 * reversed. Each comparer calls the string or object overload of NaturalOrderSort, which compares
 * case-insensitively by default. The reversed comparer simply swaps its arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.RobotStudio.UI
{
    public static class UIServices
    {
        /// <summary>
        /// Both comparers hold no per-call state, so a single instance of each is shared by every
        /// caller.
        /// </summary>
        static UIServices()
        {
            NaturalOrderSorter = new NaturalOrderSorter(false);
            ReverseNaturalOrderSorter = new NaturalOrderSorter(true);
        }

        public static IComparer<string> NaturalOrderSorter
        {
            get;
            private set;
        }

        public static IComparer<string> ReverseNaturalOrderSorter
        {
            get;
            private set;
        }

        public static int NaturalOrderSort(string lhs, string rhs, bool caseInsensitive = true)
        {
            // Null and empty strings sort after any non-empty string, and two of them count as
            // equal.
            if (string.IsNullOrEmpty(lhs) && !string.IsNullOrEmpty(rhs))
            {
                return 1;
            }
            if (!string.IsNullOrEmpty(lhs) && string.IsNullOrEmpty(rhs))
            {
                return -1;
            }
            if (string.IsNullOrEmpty(lhs) && string.IsNullOrEmpty(rhs))
            {
                return 0;
            }

            // Lowercasing both strings once lets the loop below compare them character by
            // character.
            if (caseInsensitive)
            {
                lhs = lhs.ToLowerInvariant();
                rhs = rhs.ToLowerInvariant();
            }

            int i = 0, j = 0;
            while (i < lhs.Length && j < rhs.Length)
            {
                bool lhsIsDigit = char.IsDigit(lhs[i]), rhsIsDigit = char.IsDigit(rhs[j]);
                // When both sides reach digits, each side's whole digit run is read before
                // anything is compared.
                if (lhsIsDigit && rhsIsDigit)
                {
                    string lhsDigits = "", rhsDigits = "";
                    while (i < lhs.Length && char.IsDigit(lhs[i]))
                    {
                        lhsDigits += lhs[i++];
                    }
                    while (j < rhs.Length && char.IsDigit(rhs[j]))
                    {
                        rhsDigits += rhs[j++];
                    }
                    // A longer run is the larger number, so "item10" follows "item9". Leading
                    // zeros count toward the length, so "007" sorts after "12" (length 3 against
                    // 2).
                    int result = lhsDigits.Length.CompareTo(rhsDigits.Length);
                    if (result == 0)
                    {
                        result = lhsDigits.CompareTo(rhsDigits);
                    }
                    if (result != 0)
                    {
                        return result;
                    }
                }
                else
                {
                    // Non-digit characters, or a digit facing a non-digit, compare by character
                    // code.
                    int result = lhs[i].CompareTo(rhs[j]);
                    if (result == 0)
                    {
                        i++;
                        j++;
                    }
                    else
                    {
                        return result;
                    }
                }
            }
            // If every compared part matched, the string with characters left over sorts last, so
            // "a1" precedes "a1b".
            return i < lhs.Length ? 1 : j < rhs.Length ? -1 : 0;
        }

        public static int NaturalOrderSort(object lhs, object rhs)
        {
            // Objects are compared through their ToString text, and a null object is passed on as
            // null, so it sorts last.
            return NaturalOrderSort(lhs?.ToString(), rhs?.ToString());
        }
    }

    /// <summary>
    /// Serves both generic and non-generic sorting. With _reverse set, the order flips entirely, so
    /// nulls and empty strings come first.
    /// </summary>
    internal class NaturalOrderSorter : IComparer<string>, IComparer
    {
        private bool _reverse;

        public NaturalOrderSorter(bool reverse)
        {
            _reverse = reverse;
        }

        public int Compare(string x, string y)
        {
            if (!_reverse)
            {
                return UIServices.NaturalOrderSort(x, y);
            }
            return UIServices.NaturalOrderSort(y, x);
        }

        public int Compare(object x, object y)
        {
            if (!_reverse)
            {
                return UIServices.NaturalOrderSort(x, y);
            }
            return UIServices.NaturalOrderSort(y, x);
        }
    }
}
