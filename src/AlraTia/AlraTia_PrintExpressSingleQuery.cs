/*
 * Declares a bill class adding nothing to Lgc_Bill_SubBase beyond a constructor.
 */
using DBACCESS;
using LgcPUB;

namespace AlraTia
{
    public class AlraTia_PrintExpressSingleQuery : Lgc_Bill_SubBase
    {
        public AlraTia_PrintExpressSingleQuery()
            : base()
        {

        }
    }
}
