using System;
using System.Collections.Generic;

namespace DMS
{
    /// <summary>
    /// List view entry class. A local interface type for showing entries in a list view template.
    /// </summary>
    public class ListViewType
    {
        /// <summary>
        /// These properties raise no change notification, so edits made after binding do not
        /// refresh the list view.
        /// </summary>
        public String Name { get; set; }
        public String Description { get; set; }
        public String IP { get; set; }
    }
}
