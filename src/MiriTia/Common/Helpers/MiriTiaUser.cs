using System;

namespace MiriTia.Common.Helpers
{
    /// <summary>
    /// A licensed user; the user can't be removed before LockingEnds.
    /// </summary>
    public class MiriTiaUser
    {
        public string LoginName { get; set; }

        public DateTime LockingEnds { get; set; }
    }
}
