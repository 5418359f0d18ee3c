/*
 * Carries one image record and renders it as a fixed-width text row.
 */
using CapPerformer.Properties;

namespace CapPerformer.ViewModels
{
    public class WebsiteImageModel
    {
        public int id;
        public string name;
        public string relative_address;
        public string is_cork;
        public string is_unbottled;
        public string comment;
        public string control_sum;
        public string image_encoded;

        public override string ToString()
        {
            // Columns are left-aligned at widths 5, 120, 15, 15 and 50. Cork and unbottled text
            // appear only when the field is exactly "1".
            return string.Format("{0,-5}{1,-120}{2, -15}{3,-15} {4,-50}", id, relative_address + "\\" + name, is_cork == "1" ? Resources.Cork : string.Empty, is_unbottled == "1" ? Resources.Unbottled : string.Empty, comment);
        }
    }
}
