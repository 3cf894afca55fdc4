/*
 * One barcode and its picked quantity, an entry in the details list of BKPickMaster; both
 * properties stay settable.
 */
namespace AlraTia.Bean
{
    /// <summary>
    /// 拣货明细：条码及其数量
    /// </summary>
    public class BKPickDetail
    {
        public BKPickDetail(string barCode, int qty)
        {
            BarCode = barCode;
            Qty = qty;
        }

        public string BarCode { get; set; }

        public int Qty { get; set; }
    }
}
