/*
 * Moves storage locations under or out from a parent location and logs each move. Callers pick the
 * action by option name: "StorerUp" needs six arguments, "StorerDown" needs five, and any other
 * name returns the text "OptionType is null!".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using DBACCESS;
using System.Security.Cryptography;
namespace AlraTia
{
  public class AlraTia_StorerMove : Lgc_Bill_SubBase
  {

    public AlraTia_StorerMove()
    {
    }

    public override string ExecEspecialOperate(string connString, string sysLang, String optionType, String[] arParameter)
    {
      string result = "OptionType is null!";

      switch (optionType.Trim())
      {
        case "StorerUp":
          // Argument order: company, operator, personnel, stock, parent location, location list.
          // StorerDown takes the same order without the parent.
          return StorerUp(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4], arParameter[5]);

        case "StorerDown":
          return StorerDown(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4]);
      }
      return result;
    }
    public override string ExecEspecialOperate(string connString, string sysLang, String optionType, String[] arParameter, DataSet dsParameter)
    {
      string result = "OptionType is null!";

      switch (optionType.Trim())
      {

        case "xxxxx":
          break;
      }
      return result;
    }


    public override DataSet ExecEspecialOperate2(string connString, string sysLang, String optionType, String[] arParameter)
    {
      DataSet rst = new DataSet();

      StringBuilder sbsql = new StringBuilder();
      if (optionType.ToUpper() == "".ToUpper())
      {

      }
      else if (optionType.ToUpper() == "GetLookupData".ToUpper())
      {

      }

      return rst;
    }


    /// <summary>
    /// The parent is set first and the log row is written afterwards, so the log (MoveType 1)
    /// records the new ParentStorerID. Scalar values are embedded with SF inside the template's own
    /// quotes, so "A'B" becomes 'A''B'.
    /// </summary>
    public static string StorerUp(string connString, string CompanyID, string Operator, string PersonnelID, string StockID, string ParentStorerID, string StorerIDs)
    {
      string sql = @"
DECLARE @CompanyID VARCHAR(10)
DECLARE @StockID VARCHAR(20)
DECLARE @ParentStorerID VARCHAR(20)
DECLARE @Operator VARCHAR(20)
DECLARE @PersonnelID VARCHAR(20)

SET @CompanyID      = '{0}'
SET @StockID        = '{1}'
SET @ParentStorerID = '{2}'
SET @Operator       = '{3}'
SET @PersonnelID    = '{4}'

UPDATE Wms_Bas_Storer
SET    ParentStorerID = @ParentStorerID
WHERE  CompanyID = @CompanyID
AND    StockID = @StockID
AND    StorerID IN ({5})

INSERT INTO Wms_Inv_MoveStorerUpDownLog(CompanyID, StockID, MoveType, WaveBillNo, StorerID, ParentStorerID, PersonnelID, UserID,
              Remark, ModifyDTM         )
  SELECT @CompanyID, @StockID, 1, '', StorerID, ParentStorerID, @PersonnelID, @Operator, '', getdate()
  FROM   Wms_Bas_Storer
  WHERE  CompanyID = @CompanyID
  AND    StockID = @StockID
  AND    StorerID IN ({5})";

      List<IDbDataParameter> parms = new List<IDbDataParameter>();
      // SqlInParams builds the text for both IN lists from StorerIDs. Any parameters it adds to
      // parms are sent with the command. The method returns the Int32 result of
      // DataAccess.ExecuteNonQuery as text.
      Int32 r = DataAccess.ExecuteNonQuery(connString,
                                           string.Format(sql, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(StockID), AlraTia_Base.SF(ParentStorerID),
                                                         AlraTia_Base.SF(Operator), AlraTia_Base.SF(PersonnelID), SqlInParams(StorerIDs, "StorerID", parms)), parms.ToArray());

      return r + "";
    }

    /// <summary>
    /// Here the log row (MoveType 0) is written before the parent is cleared to an empty string.
    /// That way the log keeps the ParentStorerID the location had before the move.
    /// </summary>
    public static string StorerDown(string connString, string CompanyID, string Operator, string PersonnelID, string StockID, string StorerIDs)
    {
      string sql = @"
DECLARE @CompanyID VARCHAR(10)
DECLARE @StockID VARCHAR(20)
DECLARE @Operator VARCHAR(20)
DECLARE @PersonnelID VARCHAR(20)

SET @CompanyID      = '{0}'
SET @StockID        = '{1}'
SET @Operator       = '{2}'
SET @PersonnelID    = '{3}'

INSERT INTO Wms_Inv_MoveStorerUpDownLog(CompanyID, StockID, MoveType, WaveBillNo, StorerID, ParentStorerID, PersonnelID, UserID,
              Remark, ModifyDTM         )
  SELECT @CompanyID, @StockID, 0, '', StorerID, ParentStorerID, @PersonnelID, @Operator, '', getdate()
  FROM   Wms_Bas_Storer
  WHERE  CompanyID = @CompanyID
  AND    StockID = @StockID
  AND    StorerID IN ({4})

UPDATE Wms_Bas_Storer
SET    ParentStorerID = ''
WHERE  CompanyID = @CompanyID
AND    StockID = @StockID
AND    StorerID IN ({4})
";

      List<IDbDataParameter> parms = new List<IDbDataParameter>();
      Int32 r = DataAccess.ExecuteNonQuery(connString, string.Format(sql, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(StockID), AlraTia_Base.SF(Operator), AlraTia_Base.SF(PersonnelID), SqlInParams(StorerIDs, "StorerID", parms)), parms.ToArray());

      return r + "";
    }



    /// <summary>
    /// Same sizing rule as AlraTia_Base.GetDBParamString. This class derives from Lgc_Bill_SubBase
    /// rather than AlraTia_Base, so it carries its own copy.
    /// </summary>
    public static System.Data.IDbDataParameter GetDBParamString(string paramName, int size, string value)
    {
      int sizeNew = 0;
      if (size > 0 && value != null && value.Length < size)
      {
        sizeNew = size;
      }

      return DataAccess.CreateInParam(paramName, System.Data.DbType.String, sizeNew, value);
    }


    //-------=====以下是公共方法==========----//
    public static bool isNull(System.Data.DataTable dt)
    {
      // Copies of the AlraTia_Base emptiness checks. The DataSet form looks only at its first
      // table.
      if (dt == null || dt.Rows.Count <= 0)
      {
        return true;
      }
      else
        return false;
    }

    public static bool isNull(System.Data.DataSet ds)
    {
      if (ds == null || ds.Tables.Count <= 0 || isNull(ds.Tables[0]))
      {
        return true;
      }
      else
        return false;
    }


  }
}
