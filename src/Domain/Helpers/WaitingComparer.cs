using Dorrabex.EvneNo.Web.Models;
using System.Collections.Generic;

namespace Dorrabex.EvneNo.Web.Domain.Helpers
{
    /// <summary>
    /// Two waiting tickets are the same when they have the same TicketID. The macro engine can
    /// put one ticket into the waiting list more than once (e.g. from two macro lines), and
    /// Distinct with this comparer counts it once.
    /// </summary>
    public class WaitingComparer : IEqualityComparer<qmTicket>
    {
        public bool Equals(qmTicket x, qmTicket y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            return x.TicketID == y.TicketID;
        }

        public int GetHashCode(qmTicket obj)
        {
            return obj == null ? 0 : obj.TicketID.GetHashCode();
        }
    }
}
