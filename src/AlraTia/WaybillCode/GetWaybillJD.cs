/*
 * Serializable data shapes for a waybill request and its result, with no logic beyond constructors
 * that copy their arguments into public fields. GetWaybillJD carries a list of orderInfo. Each
 * orderInfo holds company, order, shop, warehouse, consignee and sender fields, two address
 * objects of identical shape (FormAddress and ToAddress) and a list of PackageItems.
 * GetWaybillJDResult carries an error code and message plus a list of ExpressInfo with per-order
 * fields such as ExpressNo, Isget and print template data.
 */
using System;
using System.Collections.Generic;

namespace AlraTia.WaybillCode
{
    /// <summary>
    /// 电子面单
    /// </summary>
    public class GetWaybillJD
    {
        /// <summary>
        /// Takes no arguments; the orderInfo list starts empty for callers to fill.
        /// </summary>
        public GetWaybillJD()
        { }

        public List<orderInfo> orderInfo = new List<orderInfo>();
    }

    /// <summary>
    /// Marks the class for runtime serialization, as on the other data classes below.
    /// </summary>
    [Serializable]
    public class orderInfo
    {
        /// <summary>
        /// Copies every argument except package items. packageItems stays the empty list from its
        /// initializer, so items must be added afterwards.
        /// </summary>
        public orderInfo(string Companyid, string Orderid, string Shopid, string ExpressCode, string Stockid, int Onlientype,
            string ConsigneeName, string ConsigneePhone, string ProductType, string SendName, string SendPhone,
            FormAddress formAddress, ToAddress toAddress)
        {
            this.CompanyID = Companyid;
            this.Orderid = Orderid;
            this.Shopid = Shopid;
            this.ExpressCode = ExpressCode;
            this.Stockid = Stockid;
            this.Onlientype = Onlientype;
            this.ConsigneeName = ConsigneeName;
            this.ConsigneePhone = ConsigneePhone;
            this.ProductType = ProductType;
            this.SendName = SendName;
            this.SendPhone = SendPhone;
            this.formAddress = formAddress;
            this.toAddress = toAddress;
        }

        // 分别为  货主,订单编号,店铺编号,物流单号,发货仓编号,在线付类型,收件人姓名,收件人手机号
        public string CompanyID = string.Empty;
        public string Orderid = string.Empty;
        public string Shopid = string.Empty;
        public string ExpressCode = string.Empty;
        public string Stockid = string.Empty;
        /// <summary>
        /// Defaults to 4, but the only constructor always overwrites it.
        /// </summary>
        public int Onlientype = 4;
        public string ConsigneeName = string.Empty;
        public string ConsigneePhone = string.Empty;
        public string ProductType = string.Empty;
        public string SendName = string.Empty;
        public string SendPhone = string.Empty;

        /// <summary>
        /// Not set by the constructor.
        /// </summary>
        public List<PackageItems> packageItems = new List<PackageItems>();
        public FormAddress formAddress = null;
        public ToAddress toAddress = null;
    }
    [Serializable]
    public class PackageItems
    {
        /// <summary>
        /// Count arrives as an int and is widened into the long field.
        /// </summary>
        public PackageItems(int Count, string ItemName)
        {
            this.Count = Count;
            this.ItemName = ItemName;
        }
        public long Count = 0;
        public string ItemName = string.Empty;
    }

    [Serializable]
    public class FormAddress
    {
        /// <summary>
        /// FormAddress and ToAddress share the same fields and parameter order: the detail comes
        /// first, then each name followed by its code.
        /// </summary>
        public FormAddress(string AddressDetail, string Province, string ProvinceCode, string City,
            string CityCode, string Area, string AreaCode)
        {
            this.AddressDetail = AddressDetail;
            this.Province = Province;
            this.ProvinceCode = ProvinceCode;
            this.City = City;
            this.CityCode = CityCode;
            this.Area = Area;
            this.AreaCode = AreaCode;
        }

        // 分别为                    详细地址,  省,   省编号,  市,    市编号,  区,    区编号
        public string AddressDetail = string.Empty;
        public string Province = string.Empty;
        public string ProvinceCode = string.Empty;
        public string City = string.Empty;
        public string CityCode = string.Empty;
        public string Area = string.Empty;
        public string AreaCode = string.Empty;
    }

    [Serializable]
    public class ToAddress
    {
        public ToAddress(string AddressDetail, string Province, string ProvinceCode, string City,
            string CityCode, string Area, string AreaCode)
        {
            this.AddressDetail = AddressDetail;
            this.Province = Province;
            this.ProvinceCode = ProvinceCode;
            this.City = City;
            this.CityCode = CityCode;
            this.Area = Area;
            this.AreaCode = AreaCode;
        }
        // 分别为                    详细地址,  省,   省编号,  市,    市编号,  区,    区编号
        public string AddressDetail = string.Empty;
        public string Province = string.Empty;
        public string ProvinceCode = string.Empty;
        public string City = string.Empty;
        public string CityCode = string.Empty;
        public string Area = string.Empty;
        public string AreaCode = string.Empty;
    }

    // 构造访问result对象
    [Serializable]
    public class GetWaybillJDResult
    {
        /// <summary>
        /// Both strings stay null until filled; ExpressInfo starts as an empty list.
        /// </summary>
        public string errcode;
        public string errmsg;
        public List<ExpressInfo> ExpressInfo = new List<ExpressInfo>();
    }

    [Serializable]
    public class ExpressInfo
    {
        /// <summary>
        /// Fields here have no initializers, so the strings start as null and the two bools as
        /// false.
        /// </summary>
        public string Orderid;
        public string ExpressNo;
        public string Isget;
        public string Notgetmsg;
        public string ShortAddress;
        public string PackageCenterCode;
        public string PackageCenterName;
        public string PrintData;
        public string TemplateURL;
        public bool ISCNPrint;
        public bool ISEncrypt;
        public string CustomTemplateURL;
    }
}
