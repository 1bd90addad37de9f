/*
 * Sorts SimCardShow items by one of five precomputed sort keys, chosen when the comparer is
 * constructed. Every key is compared y against x, so larger keys come first, and a null item sorts
 * before any non-null one.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using BoxUser.Business;

namespace BoxUser.UI.User.UserSetPage.S04User
{
    public class IotCardComparer : IComparer<SimCardShow>
    {
        private IotCardCompareType _compareType;

        public IotCardComparer(IotCardCompareType compareType)
        {
            _compareType = compareType;
        }
        public int Compare(SimCardShow x, SimCardShow y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;

            switch (_compareType)
            {
                // Comparing y to x gives descending order: if x.DefaultSort is 3 and y.DefaultSort
                // is 7, the result is positive, so y is placed before x.
                case IotCardCompareType.DefaultSort:
                    return y.DefaultSort.CompareTo(x.DefaultSort);
                case IotCardCompareType.FlowUp:
                    return y.FlowUpSort.CompareTo(x.FlowUpSort);
                case IotCardCompareType.FlowDown:
                    return y.FlowDownSort.CompareTo(x.FlowDownSort);
                case IotCardCompareType.ExpireUp:
                    return y.ExpireUpSort.CompareTo(x.ExpireUpSort);
                case IotCardCompareType.ExpireDown:
                    return y.ExpireDownSort.CompareTo(x.ExpireDownSort);

                // Any enum value other than the five handled ones throws ArgumentException in the
                // middle of the sort.
                default:
                    throw new ArgumentException("无效的比较类型");
            }
        }
    }
}
