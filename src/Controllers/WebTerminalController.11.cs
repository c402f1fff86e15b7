using System.Web.Mvc;

namespace Dorrabex.EvneNo.Web.Controllers
{
    public partial class WebTerminalController : Controller
    {
    }
}
