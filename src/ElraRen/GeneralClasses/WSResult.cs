/*
 * Result shape with an integer code and error text; nothing here sets or interprets either value.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ElraRen.GeneralClasses
{
    public class WSResult
    {
        public int Result { get; set; }
        public string ErrorMessage { get; set; }
    }
}
