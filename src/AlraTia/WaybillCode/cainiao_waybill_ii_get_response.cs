/*
 * Holds a waybill response: an OK flag, message and request id, plus entries giving each waybill's
 * code, print data and object id.
 */
using System.Collections.Generic;

namespace AlraTia.WaybillCode
{
    public class cainiao_waybill_ii_get_response
    {
        public List<waybill_cloud_print_response> modules;
        public bool isOK = true;
        public string msg = "";
        public string request_id = "";
    }

    public class waybill_cloud_print_response
    {
        public string waybill_code = "";
        public string print_data = "";
        public string object_id = "";
    }
}
