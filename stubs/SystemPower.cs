// Stands in for suspend and hibernate (SetSuspendState): the request is only written to the
// service log.
using SyreZa;

namespace GalviTix.Stubs
{
    public static class SystemPower
    {
        public static void Suspend(bool hibernate)
        {
            Logger.WriteInfo((hibernate ? "Hibernate" : "Suspend") + " requested (stand-in: the machine is not put to sleep).");
        }
    }
}
