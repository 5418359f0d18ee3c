/*
 * Holds one catalog node as a tree, with child nodes in children.
 */
using System.Collections.Generic;

namespace CapPerformer.ViewModels
{
    public class WebsiteCatalogModel
    {
        public List<WebsiteCatalogModel> children;
        public string comment;
        public string display_name;
        public string flag;
        public int id;
        /// <summary>
        /// Nullable, so a node may have no parent.
        /// </summary>
        public int? id_parent;
        public int level;
        public string name;
        public int number_of_caps;
        public string view_type;

    }
}
