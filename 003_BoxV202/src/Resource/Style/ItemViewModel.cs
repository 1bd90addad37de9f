/*
 * A plain tree node holding a name and its child nodes, without change notification.
 */
using System.Collections.Generic;

namespace BoxV2_02.Resource.Style
{
    public class ItemViewModel
    {
        public string Name { get; set; }

        public IList<ItemViewModel> Children { get; set; }

    }
}
