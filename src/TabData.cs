using System.Management.Automation;

using System.Web;
using System.Web.Script.Serialization;
using System.Dynamic;
using System.Data.SQLite;
using System.Net.Http;
using System.Net.Http.Headers;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
