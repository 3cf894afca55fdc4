/*
 * Groups a wave bill number and storer code with a list of BKPickDetail entries; the constructor
 * starts details as an empty list, so callers can add entries at once.
 */
using System.Collections.Generic;

namespace AlraTia.Bean
{
    /// <summary>
    /// 推送给收货系统的拣货信息：波次单、储位及其拣货明细
    /// </summary>
    public class BKPickMaster
    {
        public BKPickMaster(string waveBillNo, string storerCode)
        {
            WaveBillNo = waveBillNo;
            StorerCode = storerCode;
            details = new List<BKPickDetail>();
        }

        public string WaveBillNo { get; set; }

        public string StorerCode { get; set; }

        public List<BKPickDetail> details { get; set; }
    }
}
