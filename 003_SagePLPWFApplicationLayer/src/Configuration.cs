using System.Collections.Concurrent;
using System.Windows.Threading;
using Sage.PL.PWF.Defs;
using Sage.PL.SDrive.Defs;
#if (!PRESENTATION_SERVER)
using Sage.PL.PWF.UI;
#endif

#if (!PRESENTATION_SERVER)
using Task = Sage.PL.PWF.UI.Task;
#endif

namespace Sage.PL.PWF.ApplicationLayer
{
    internal class Configuration
    {
        public Configuration()
        {
        }
    }
}
