/*
 * Turns the rows of a DataSet's first table into the inputs for one named warehouse operation,
 * chosen by a case-insensitive match on the operation name. For most operations it writes one
 * "Insert Into #temp(...) Select ..." statement per row into a StringBuilder, with values embedded
 * as quoted literals through SqlText and SqlNumber. It then packs the text and the per-call values
 * into an IDbDataParameter array built with DataAccess. Header values such as company, stock,
 * personnel and operator come from the first row only, so those branches need at least one row. An
 * unmatched operation name returns null.
 */
using System;
using System.Text;
using System.Data;
using System.Globalization;
using System.Linq;
using DBACCESS;

namespace AlraTia
{
  public partial class AlraTia_ScanPublic : AlraTia_Base
    {

      #region CreateParam
      /// <summary>
      /// Turns any value into text that can sit inside a single-quoted SQL literal by doubling each
      /// single quote, e.g. O'Neil becomes O''Neil; the caller supplies the surrounding quotes.
      /// </summary>
      private static string SqlText(object value)
      {
          // A C# null gives an empty string. A DataRow returns DBNull.Value for a null cell, which
          // is not C# null and whose ToString() is empty, so null cells also come out as ''.
          return value == null ? string.Empty : value.ToString().Replace("'", "''");
      }

      /// <summary>
      /// Renders a value as a bare, unquoted SQL number, or as the keyword NULL when the value does
      /// not parse as a decimal. Only the BoxWeight column of the box-up branches uses it.
      /// </summary>
      private static string SqlNumber(object value)
      {
          decimal number;
          // Parsing uses NumberStyles.Number with the invariant culture, so a leading sign, a '.'
          // decimal point and ',' thousands separators are accepted. For example, "1,250.5" parses
          // to 1250.5. DBNull gives "", which fails to parse and falls through to NULL.
          if (value != null && decimal.TryParse(value.ToString(), NumberStyles.Number, CultureInfo.InvariantCulture, out number))
          {
              // Formatting with the invariant culture always writes '.' as the decimal point. A
              // decimal keeps its scale, so "3.500" comes out as 3.500.
              return number.ToString(CultureInfo.InvariantCulture);
          }
          // The word is returned without quotes, so the SQL column gets a real NULL rather than
          // the string 'NULL'.
          return "NULL";
      }

      /// <summary>
      /// Dispatches on optionType and returns the parameter array for that operation. Every branch
      /// reads dsParameter.Tables[0] by column name, and a column missing from that table throws
      /// ArgumentException from the DataRow indexer. The only column treated as optional is BoxCode
      /// in the two pick-task branches. Any optionType that matches no branch falls to the final
      /// else and returns null, so callers have to check for that.
      /// </summary>
      private IDbDataParameter[] CreateUpdateReceiptDetailParam(string optionType, DataSet dsParameter, string sysLang)
      {
           // Stays null unless a branch matches. It is what the final else returns for an unknown
           // operation name.
           IDbDataParameter[] ParameterInfo = null;
           StringBuilder sbSql = new StringBuilder();

           #region 入库收货
           // Both sides are upper-cased, so "spwms_updatereceiptdetail" also matches this branch.
           if (optionType.ToUpper() == "spWMS_UpdateReceiptDetail".ToUpper())
           {
               sbSql.Clear();
               // 1-based position of the current row, counted over every row in the table. It is
               // used as the generated box code for rows that have none.
               int i = 1;
               // Each row adds one INSERT…SELECT with no separator except the leading space. All
               // rows end up in a single batch text passed as @Sql, and with zero rows that text
               // is empty.
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {

                   // The column list is fixed and is not checked against the SELECT. The list has
                   // 22 columns, and each row must supply exactly 22 values in the same order,
                   // BoxCode included, for the statement to line up.
                   sbSql.Append(" Insert Into #MaterialTable(CompanyID ,BillNo ,MaterialID ,MaterialCode ,MaterialShortName ,SizeID ,");
                   sbSql.Append(" BarCode ,SizeName,UnitID ,Qty ,PageQty ,Materialtype ,VendCustID ,SourceBillNo ,SourceBillTypeID,ReceiptType ,");
                   sbSql.Append(" StockID, PersonnelID, Operator,BoxCode,IsSysBoxCode,InRule)");

                   // Every value is written as a quoted string literal, numeric fields such as Qty
                   // and PageQty included. Any conversion to a column type happens on the database
                   // side.
                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   // These inline Replace calls double quotes exactly as SqlText does, for every
                   // value a DataRow can return.
                   sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                   sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["SizeID"]) + "' SizeID ,");
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   sbSql.Append(" '" + SqlText(dr["UnitID"]) + "' UnitID ,'" + SqlText(dr["Qty"]) + "' Qty ,");
                   sbSql.Append(" '" + SqlText(dr["PageQty"]) + "' PageQty ,'" + SqlText(dr["Materialtype"]) + "' Materialtype ,");
                   sbSql.Append(" '" + SqlText(dr["VendCustID"]) + "' VendCustID ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                   sbSql.Append(" '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID,'" + SqlText(dr["ReceiptType"]) + "' ReceiptType, ");
                   sbSql.Append(" '" + SqlText(dr["StockID"]) + "' StockID,'" + SqlText(dr["PersonnelID"]) + "' PersonnelID, ");
                   sbSql.Append(" '" + SqlText(dr["Operator"]) + "' Operator, ");

                   // A DBNull BoxCode also counts as empty here, because its ToString() is "".
                   if (dr["BoxCode"].ToString() == string.Empty)
                   {
                       // ReceiptType is compared as text, so only the exact strings "0" and "1"
                       // choose a generated box code.
                       if (dr["ReceiptType"].ToString() == "0")
                           //入库单收货 不指定箱号
                       {
                           // The box code becomes the row's position. For example, if row 1
                           // carries BoxCode "B7" and row 2 has none with ReceiptType "0", row 2
                           // gets '2', because i counts every row, not only those without a code.
                           sbSql.Append(" '" + i.ToString() + "' BoxCode, ");
                       }
                       else if (dr["ReceiptType"].ToString() == "1")
                       {
                           // With ReceiptType "1" and no box code, every such row shares the same
                           // fixed ten-Z literal as its box code.
                           sbSql.Append(" 'ZZZZZZZZZZ' BoxCode, ");
                       }
                   }
                   else
                   {
                       // A supplied box code is kept as given, only quote-escaped.
                       sbSql.Append(" '" + SqlText(dr["BoxCode"]) + "' BoxCode, ");
                   }
                   sbSql.Append(" '" + SqlText(dr["IsSysBoxCode"]) + "' IsSysBoxCode, ");
                   sbSql.Append(" '" + SqlText(dr["InRule"]) + "' InRule ");
                   // Incremented once per row whichever BoxCode path ran, which keeps generated
                   // codes equal to row positions.
                   i += 1;

               }

               // This operation takes only the batch text, the return slot and the language.
               // Unlike later branches, it reads no values from the first row, so an empty table
               // still builds parameters.
               ParameterInfo = new IDbDataParameter[3];
               // The whole generated batch travels as one string parameter, created with 0 as its
               // third argument.
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               // @RetVal is the only parameter created with CreateInOutParam, given an initial -1.
               // It is named the same way in every branch.
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
               return ParameterInfo;

           }
           #endregion

           #region 封箱
           else if (optionType.ToUpper() == "WMS_MaterialBoxUp".ToUpper())
           {
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // Only rows with a non-empty ConfirmQty greater than zero produce an INSERT, so
                   // zero, negative and blank quantities are skipped. A non-numeric ConfirmQty
                   // makes Convert.ToDecimal throw FormatException, which aborts the whole build.
                   // If every row is skipped, @Sql is an empty string.
                   if (dr["ConfirmQty"].ToString() != string.Empty && Convert.ToDecimal(dr["ConfirmQty"].ToString()) > 0)
                   {
                       sbSql.Append(" Insert Into #MaterialTable(CompanyID, BillNo, MaterialID, MaterialCode, MaterialShortName, SizeID, BarCode, ");
                       sbSql.Append(" SizeName, UnitID, Qty, VendCustID, SourceBillNo, SourceBillTypeID, VendCustAddress,SowingStorerID, BoxSize, BoxWeight) ");

                       // The BillNo column is filled from WaveBillNo, and Qty further down from
                       // ConfirmQty, not from columns named BillNo or Qty.
                       sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["WaveBillNo"]) + "' BillNo ,");
                       sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                       sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["SizeID"]) + "' SizeID ,");
                       sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                       sbSql.Append(" '" + SqlText(dr["UnitID"]) + "' UnitID ,'" + SqlText(dr["ConfirmQty"]) + "' Qty ,");

                       sbSql.Append(" '" + SqlText(dr["VendCustID"]) + "' VendCustID ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                       sbSql.Append(" '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID,'" + SqlText(dr["VendCustAddress"]) + "' VendCustAddress, ");
                       sbSql.Append(" '" + SqlText(dr["SowingStorerID"]) + "' SowingStorerID, ");
                       sbSql.Append(" '" + SqlText(dr["BoxSize"]) + "' BoxSize, ");
                       // This is the one value not wrapped in quotes. SqlNumber yields either a
                       // plain number or NULL, so a blank or non-numeric weight is stored as a
                       // real NULL instead of failing.
                       sbSql.Append(SqlNumber(dr["BoxWeight"]) + " BoxWeight ");
                   }

               }
               // Seven parameters. Slots 3 to 6 repeat header values taken from Rows[0] only, so
               // the table must have at least one row even when every row was filtered out above;
               // otherwise Rows[0] throws.
               ParameterInfo = new IDbDataParameter[7];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               // Header values come from the first row. Later rows are assumed to share them,
               // because their CompanyID, StockID, PersonnelID and Operator are never compared.
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               return ParameterInfo;

           }
           #endregion;

           #region 入库收货(款式)
           else if (optionType.ToUpper() == "spWMS_UpdateStyleRecDetail".ToUpper())
           {
               // The statements built here match the receipt branch column for column, including
               // the row-position and ten-Z box-code rules. Only the operation name that selects
               // it differs.
               sbSql.Clear();
               // Same row counter as in the receipt branch: it numbers every row from 1 and is
               // used only for rows without a BoxCode.
               int i = 1;
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {

                   sbSql.Append(" Insert Into #MaterialTable(CompanyID ,BillNo ,MaterialID ,MaterialCode ,MaterialShortName ,SizeID ,");
                   sbSql.Append(" BarCode ,SizeName,UnitID ,Qty ,PageQty ,Materialtype ,VendCustID ,SourceBillNo ,SourceBillTypeID,ReceiptType ,");
                   sbSql.Append(" StockID, PersonnelID, Operator,BoxCode,IsSysBoxCode,InRule)");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                   sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["SizeID"]) + "' SizeID ,");
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   sbSql.Append(" '" + SqlText(dr["UnitID"]) + "' UnitID ,'" + SqlText(dr["Qty"]) + "' Qty ,");
                   sbSql.Append(" '" + SqlText(dr["PageQty"]) + "' PageQty ,'" + SqlText(dr["Materialtype"]) + "' Materialtype ,");
                   sbSql.Append(" '" + SqlText(dr["VendCustID"]) + "' VendCustID ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                   sbSql.Append(" '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID,'" + SqlText(dr["ReceiptType"]) + "' ReceiptType, ");
                   sbSql.Append(" '" + SqlText(dr["StockID"]) + "' StockID,'" + SqlText(dr["PersonnelID"]) + "' PersonnelID, ");
                   sbSql.Append(" '" + SqlText(dr["Operator"]) + "' Operator,");

                   // A blank or DBNull BoxCode falls into the generated-code rules, as in the
                   // receipt branch.
                   if (dr["BoxCode"].ToString() == string.Empty)
                   {
                       if (dr["ReceiptType"].ToString() == "0")
                           //入库单收货 不指定箱号
                       {
                           sbSql.Append(" '" + i.ToString() + "' BoxCode, ");
                       }
                       else if (dr["ReceiptType"].ToString() == "1")
                       {
                           sbSql.Append(" 'ZZZZZZZZZZ' BoxCode, ");
                       }
                   }
                   else
                   {
                       sbSql.Append(" '" + SqlText(dr["BoxCode"]) + "' BoxCode, ");
                   }
                   sbSql.Append(" '" + SqlText(dr["IsSysBoxCode"]) + "' IsSysBoxCode, ");
                   sbSql.Append(" '" + SqlText(dr["InRule"]) + "' InRule ");
                   i += 1;

               }

               // Same three parameters as the receipt branch, with the language again given 10 as
               // its third argument instead of the 100 used elsewhere.
               ParameterInfo = new IDbDataParameter[3];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
               return ParameterInfo;

           }
           #endregion

           #region 库区移动
           else if (optionType.ToUpper() == "WMS_UpdateStorerMove".ToUpper())
           {
               // No SQL text is built for this operation. Every value comes from Rows[0], so only
               // the first row matters and an empty table throws. @RetVal sits at index 0 here
               // rather than index 1, so parameters are found by name, not by a shared position.
               ParameterInfo = new IDbDataParameter[7];
               ParameterInfo[0] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[1] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);

               ParameterInfo[2] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());

               // OperType is read straight from the first row and passed through unchanged.
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@OperType", DbType.String, 100, dsParameter.Tables[0].Rows[0]["OperType"].ToString());
               return ParameterInfo;

           }
           #endregion


           #region 分拣指令

           else if (optionType.ToUpper() == "WMS_MaterialPickTask".ToUpper())
           {
               // Every row is inserted without any quantity filter, unlike the box-up branches.
               // Qty takes the row's ConfirmQty.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // The target is #MaterialPickTask, and the batch is passed as @PickSql instead
                   // of @Sql.
                   sbSql.Append(" Insert Into #MaterialPickTask(CompanyID, BillNo, Sequence, SourceBillNo, SourceBillTypeID, ExpStorerID, SowingStorerID, ");
                   sbSql.Append(" VendCustID,VendCustAddress,MaterialID, MaterialCode, MaterialShortName, UnitID, SizeID,SizeName, BarCode, Qty) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   sbSql.Append("  '" + SqlText(dr["Sequence"]) + "' Sequence ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                   sbSql.Append("  '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID ,'" + SqlText(dr["ExpStorerID"]) + "' ExpStorerID ,");
                   sbSql.Append("  '" + SqlText(dr["SowingStorerID"]) + "' SowingStorerID ,");
                   sbSql.Append(" '" + SqlText(dr["VendCustID"]) + "' VendCustID ,'" + SqlText(dr["VendCustAddress"]) + "' VendCustAddress ,");
                   sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                   sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["UnitID"]) + "' UnitID ,");
                   sbSql.Append(" '" + SqlText(dr["SizeID"]) + "' SizeID ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   // Qty is filled from ConfirmQty, so a table without a ConfirmQty column throws
                   // even though the target column is named Qty.
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + SqlText(dr["ConfirmQty"]) + "' Qty ");

               }
               // Eight parameters. Index 7 is always filled, either from the first row's BoxCode
               // or with an empty string.
               ParameterInfo = new IDbDataParameter[8];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@PickSql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               // BoxCode is optional for this operation. If the column exists, the first row's
               // value is used, and a DBNull there also becomes "".
               if (dsParameter.Tables[0].Columns.Contains("BoxCode"))
               {
                   ParameterInfo[7] = DataAccess.CreateInParam<string>("@BoxCode", DbType.String, 100, dsParameter.Tables[0].Rows[0]["BoxCode"].ToString());
               }
               else
               {
                   // With no BoxCode column, an empty string is passed rather than leaving index 7
                   // null, so the array never holds a null slot.
                   ParameterInfo[7] = DataAccess.CreateInParam<string>("@BoxCode", DbType.String, 100, "");
               }
               return ParameterInfo;

           }
           #endregion

           #region 库区移动帮助
           else if (optionType.ToUpper() == "WMS_GetStorerMoveHelp".ToUpper())
           {

               // Each row contributes only its company, stock, material and size, which narrows
               // the INSERT to four columns.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // The MaterialID value is quote-escaped inline, which is equivalent to SqlText
                   // for DataRow values.
                   sbSql.Append(" Insert Into #MaterialTable(CompanyID, StockID, MaterialID, SizeID) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["StockID"]) + "' StockID ,");
                   sbSql.Append("  '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + SqlText(dr["SizeID"]) + "' SizeID");

               }
               ParameterInfo = new IDbDataParameter[5];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               // @OperType is filled from the MoveOperType column, not from OperType as in the
               // storer-move branch, so callers of the two operations must use different column
               // names.
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@OperType", DbType.String, 100, dsParameter.Tables[0].Rows[0]["MoveOperType"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               return ParameterInfo;

           }
           #endregion

           #region  入库确认
           else if (optionType.ToUpper() == "WMS_MaterialRecConfirm".ToUpper())
           {
               // Each row's InQty becomes Qty and its CreateType is carried along. Rows are
               // inserted unfiltered, so zero or blank quantities reach the database as ''.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   sbSql.Append(" Insert Into #MaterialTable(CompanyID,BillNo, StockID,SourceBillNo,SourceBillTypeID, MaterialID, SizeID,Qty,CreateType) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,'" + SqlText(dr["StockID"]) + "' StockID ,");
                   sbSql.Append(" '" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,'" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID ,");
                   sbSql.Append("  '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + SqlText(dr["SizeID"]) + "' SizeID,");
                   // Quantities are quoted text here too, so a blank InQty produces '' rather than
                   // NULL.
                   sbSql.Append("  '" + SqlText(dr["InQty"]) + "' Qty ,'" + SqlText(dr["CreateType"]) + "' CreateType ");

               }
               ParameterInfo = new IDbDataParameter[5];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);

               // @Operator is taken from InOperator in this branch, not from the Operator column
               // that the other branches read.
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["InOperator"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               return ParameterInfo;

           }
           #endregion

           #region  修改错码
           else if (optionType.ToUpper() == "WMS_ModifyBoxCodeError".ToUpper())
           {
               // Every row is inserted with its original, new and difference quantities exactly as
               // supplied. No arithmetic or check between Qty, NewQty and DifQty happens on this
               // side.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // The column list has 17 entries. The SELECT below supplies 17 values in the
                   // same order, from CompanyID through DifSumQty.
                   sbSql.Append(" Insert Into #MaterialTable(CompanyID, BillNo,BoxID, BoxCode, MaterialID, SizeID,MaterialCode,MaterialShortName,SizeName,BarCode, Qty, NewQty, DifQty, AddQty, DelQty, SumQty, DifSumQty) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo , ");
                   sbSql.Append(" '" + SqlText(dr["BoxID"]) + "' BoxID ,'" + SqlText(dr["BoxCode"]) + "' BoxCode ,");
                   sbSql.Append("  '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + SqlText(dr["SizeID"]) + "' SizeID,");
                   sbSql.Append("  '" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,'" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName,");
                   sbSql.Append("  '" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName ,'" + SqlText(dr["BarCode"]) + "' BarCode,");
                   sbSql.Append("  '" + SqlText(dr["Qty"]) + "' Qty ,'" + SqlText(dr["NewQty"]) + "' NewQty, ");
                   sbSql.Append("  '" + SqlText(dr["DifQty"]) + "' DifQty , ");
                   sbSql.Append("  '" + SqlText(dr["AddQty"]) + "' AddQty ,'" + SqlText(dr["DelQty"]) + "' DelQty, ");
                   sbSql.Append("  '" + SqlText(dr["SumQty"]) + "' SumQty ,'" + SqlText(dr["DifSumQty"]) + "' DifSumQty ");

               }
               ParameterInfo = new IDbDataParameter[7];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               // @Operator, @PersonnelID and @BillTypeID are created with 0 as the third argument,
               // while @CompanyID gets 100.
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 0, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 0, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               // BillTypeID is required in the first row. Without that column, the build throws
               // ArgumentException after the SQL text is already complete.
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 0, dsParameter.Tables[0].Rows[0]["BillTypeID"].ToString());
               return ParameterInfo;

           }
           #endregion

           #region 外发加工接货
           else if (optionType.ToUpper() == "WMS_MaterialCrStock".ToUpper())
           {

               // Each row becomes an INSERT into #MaterialCrStock that carries both out-side and
               // in-side stock and storer IDs. The batch is passed as @CrStockSql.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // The column list has 18 entries. Qty is the last one and is filled from InQty.
                   sbSql.Append(" Insert Into #MaterialCrStock(CompanyID, BillNo, Sequence, SourceBillNo, SourceBillTypeID, OutStockID, InStockID, ");
                   sbSql.Append(" OutStorerID, InStorerID,InStorerCode, MaterialID, MaterialCode, MaterialShortName, UnitID, SizeID, SizeName, BarCode, Qty ) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   sbSql.Append("  '" + SqlText(dr["Sequence"]) + "' Sequence ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                   sbSql.Append("  '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID ,'" + SqlText(dr["OutStockID"]) + "' OutStockID ,");
                   sbSql.Append("  '" + SqlText(dr["InStockID"]) + "' InStockID ,");
                   sbSql.Append(" '" + SqlText(dr["OutStorerID"]) + "' OutStorerID ,'" + SqlText(dr["InStorerID"]) + "' InStorerID ,");
                   sbSql.Append("  '" + SqlText(dr["InStorerCode"]) + "' InStorerCode ,");
                   sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                   sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["UnitID"]) + "' UnitID ,");
                   sbSql.Append(" '" + SqlText(dr["SizeID"]) + "' SizeID ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   // InQty, not Qty or ConfirmQty, provides the quantity for this operation.
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + SqlText(dr["InQty"]) + "' Qty ");

               }
               ParameterInfo = new IDbDataParameter[6];
               // No @StockID here, since both stock IDs travel per row inside the SQL text. Only
               // company, personnel and operator come from the first row.
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@CrStockSql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               return ParameterInfo;

           }
           #endregion

           #region 播种指令

           else if (optionType.ToUpper() == "WMS_MaterialSowTask".ToUpper())
           {
               // Every row is inserted without filtering. The wave columns feed the generic names:
               // WaveBillNo becomes BillNo and WaveSequence becomes Sequence.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   sbSql.Append(" Insert Into #MaterialSowing(CompanyID, BillNo, OperType, Sequence, OldStorerID, ");
                   sbSql.Append(" ExpSowingStorerID, SowingStorerID, MaterialID, MaterialCode, MaterialShortName, UnitID, SizeID, SizeName, BarCode, BoxID, BoxSequence, Qty) ");


                   // BillNo comes from WaveBillNo, as in the box-up branches.
                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["WaveBillNo"]) + "' BillNo ,");
                   sbSql.Append("  '" + SqlText(dr["OperType"]) + "' OperType ,");
                   sbSql.Append("  '" + SqlText(dr["WaveSequence"]) + "' Sequence ,");
                   sbSql.Append("  '" + SqlText(dr["OldStorerID"]) + "' OldStorerID ,");
                   sbSql.Append(" '" + SqlText(dr["ExpSowingStorerID"]) + "' ExpSowingStorerID ,'" + SqlText(dr["SowingStorerID"]) + "' SowingStorerID ,");
                   sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                   sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["UnitID"]) + "' UnitID ,");
                   sbSql.Append(" '" + SqlText(dr["SizeID"]) + "' SizeID ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   // BoxID is escaped inline rather than through SqlText, which gives the same
                   // output.
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + dr["BoxID"].ToString().Replace("'", "''") + "' BoxID,");
                   sbSql.Append(" '" + SqlText(dr["BoxSequence"]) + "' BoxSequence ,'" + SqlText(dr["ConfirmQty"]) + "' Qty ");
               }
               ParameterInfo = new IDbDataParameter[7];
               // The batch travels as @SowSql, followed by the same six header and return
               // parameters as the pick and box-up branches.
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@SowSql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               return ParameterInfo;

           }
           #endregion

           #region 保存分拣班组信息表
           else if (optionType.ToUpper() == "WMS_SavePersGroupInfo".ToUpper())
           {
               // Each row describes one group member assignment. Rows are inserted as given, with
               // no de-duplication, so repeated rows produce repeated INSERTs.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   sbSql.Append(" Insert Into #TmpPersonGroupData(CompanyID,BillNo,TaskType,StockID,GrpPersonnelID,PersonnelID,SourceBillNo,SourceBillTypeID) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   sbSql.Append("  '" + SqlText(dr["TaskType"]) + "' TaskType ,");
                   sbSql.Append("  '" + SqlText(dr["StockID"]) + "' StockID ,");
                   sbSql.Append("  '" + SqlText(dr["GrpPersonnelID"]) + "' GrpPersonnelID ,");
                   sbSql.Append(" '" + SqlText(dr["PersonnelID"]) + "' PersonnelID ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                   // This is the last value and has no trailing comma. The next row's statement
                   // starts with its own leading space.
                   sbSql.Append(" '" + dr["SourceBillTypeID"].ToString().Replace("'", "''") + "' SourceBillTypeID ");

               }
               ParameterInfo = new IDbDataParameter[9];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@GrpSql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);

               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               // @PersonnelID is filled from GrpPersonnelID in the first row, not from
               // PersonnelID, which is still used per row inside the SQL.
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["GrpPersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               // IsAllProc and IsCust are passed as strings exactly as they appear in the first
               // row. No conversion to a boolean happens here.
               ParameterInfo[7] = DataAccess.CreateInParam<string>("@IsAllProc", DbType.String, 100, dsParameter.Tables[0].Rows[0]["IsAllProc"].ToString());
               ParameterInfo[8] = DataAccess.CreateInParam<string>("@IsCust", DbType.String, 100, dsParameter.Tables[0].Rows[0]["IsCust"].ToString());

               return ParameterInfo;

           }
           #endregion

            #region 店铺内转扫描
           else if (optionType.ToUpper() == "WMS_MaterialStorerMvCn".ToUpper())
           {

               // Each row becomes an INSERT into #MaterialStorerMvCn with its storer and box
               // identifiers. Qty takes ConfirmQty and rows are not filtered.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   sbSql.Append(" Insert Into #MaterialStorerMvCn(CompanyID, BillNo, SourceBillNo, SourceBillTypeID, StorerID, ");
                   sbSql.Append(" StorerCode, BoxID, BoxCode, MaterialID, MaterialCode, MaterialShortName, SizeID, SizeName, BarCode, Qty) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   sbSql.Append("  '" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,'" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID ,");
                   sbSql.Append("  '" + SqlText(dr["StorerID"]) + "' StorerID ,'" + SqlText(dr["StorerCode"]) + "' StorerCode ,");
                   sbSql.Append("  '" + SqlText(dr["BoxID"]) + "' BoxID ,");

                   // MaterialID goes through SqlText here, while most other branches escape it
                   // inline; the two produce the same text.
                   sbSql.Append(" '" + SqlText(dr["BoxCode"]) + "' BoxCode ,'" + SqlText(dr["MaterialID"]) + "' MaterialID ,");
                   sbSql.Append(" '" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,'" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,");
                   sbSql.Append(" '" + SqlText(dr["SizeID"]) + "' SizeID ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + SqlText(dr["ConfirmQty"]) + "' Qty ");

               }
               ParameterInfo = new IDbDataParameter[7];
               // Reuses the name @PickSql for this batch. The receiving procedure is chosen
               // elsewhere, so the name only has to match what that procedure declares.
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@PickSql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               return ParameterInfo;

           }
           #endregion

           #region  分拣指令 客户

           else if (optionType.ToUpper() == "WMS_MaterialPickTask_Cust".ToUpper())
           {
               // The statements and parameters built here match the non-customer pick-task branch
               // exactly. Only the operation name that selects it differs.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // Same #MaterialPickTask target and 17-column list as the pick-task branch.
                   sbSql.Append(" Insert Into #MaterialPickTask(CompanyID, BillNo, Sequence, SourceBillNo, SourceBillTypeID, ExpStorerID, SowingStorerID, ");
                   sbSql.Append(" VendCustID,VendCustAddress,MaterialID, MaterialCode, MaterialShortName, UnitID, SizeID,SizeName, BarCode, Qty) ");

                   sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["BillNo"]) + "' BillNo ,");
                   sbSql.Append("  '" + SqlText(dr["Sequence"]) + "' Sequence ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                   sbSql.Append("  '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID ,'" + SqlText(dr["ExpStorerID"]) + "' ExpStorerID ,");
                   sbSql.Append("  '" + SqlText(dr["SowingStorerID"]) + "' SowingStorerID ,");
                   sbSql.Append(" '" + SqlText(dr["VendCustID"]) + "' VendCustID ,'" + SqlText(dr["VendCustAddress"]) + "' VendCustAddress ,");
                   sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                   sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["UnitID"]) + "' UnitID ,");
                   sbSql.Append(" '" + SqlText(dr["SizeID"]) + "' SizeID ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                   sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + SqlText(dr["ConfirmQty"]) + "' Qty ");

               }
               ParameterInfo = new IDbDataParameter[8];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@PickSql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               // BoxCode is optional, as in the pick-task branch. A missing column gives "" at
               // index 7 instead of throwing.
               if (dsParameter.Tables[0].Columns.Contains("BoxCode"))
               {
                   ParameterInfo[7] = DataAccess.CreateInParam<string>("@BoxCode", DbType.String, 100, dsParameter.Tables[0].Rows[0]["BoxCode"].ToString());
               }
               else
               {
                   ParameterInfo[7] = DataAccess.CreateInParam<string>("@BoxCode", DbType.String, 100, "");
               }
               return ParameterInfo;

           }
           #endregion

           #region   封箱  客户
           else if (optionType.ToUpper() == "WMS_MaterialBoxUp_Cust".ToUpper())
           {
               // Mirrors the box-up branch: rows with a blank or non-positive ConfirmQty are
               // skipped, BillNo comes from WaveBillNo, and BoxWeight goes through SqlNumber.
               sbSql.Clear();
               foreach (DataRow dr in dsParameter.Tables[0].Rows)
               {
                   // A non-numeric ConfirmQty throws FormatException from Convert.ToDecimal here,
                   // just as in the box-up branch.
                   if (dr["ConfirmQty"].ToString() != string.Empty && Convert.ToDecimal(dr["ConfirmQty"].ToString()) > 0)
                   {
                       sbSql.Append(" Insert Into #MaterialTable(CompanyID, BillNo, MaterialID, MaterialCode, MaterialShortName, SizeID, BarCode, ");
                       sbSql.Append(" SizeName, UnitID, Qty, VendCustID, SourceBillNo, SourceBillTypeID, VendCustAddress, SowingStorerID, BoxSize, BoxWeight) ");

                       sbSql.Append(" Select '" + SqlText(dr["CompanyID"]) + "' CompanyID ,'" + SqlText(dr["WaveBillNo"]) + "' BillNo ,");
                       sbSql.Append(" '" + dr["MaterialID"].ToString().Replace("'", "''") + "' MaterialID ,'" + dr["MaterialCode"].ToString().Replace("'", "''") + "' MaterialCode ,");
                       sbSql.Append(" '" + dr["MaterialShortName"].ToString().Replace("'", "''") + "' MaterialShortName ,'" + SqlText(dr["SizeID"]) + "' SizeID ,");
                       sbSql.Append(" '" + SqlText(dr["BarCode"]) + "' BarCode ,'" + dr["SizeName"].ToString().Replace("'", "''") + "' SizeName,");
                       sbSql.Append(" '" + SqlText(dr["UnitID"]) + "' UnitID ,'" + SqlText(dr["ConfirmQty"]) + "' Qty ,");

                       sbSql.Append(" '" + SqlText(dr["VendCustID"]) + "' VendCustID ,'" + SqlText(dr["SourceBillNo"]) + "' SourceBillNo ,");
                       sbSql.Append(" '" + SqlText(dr["SourceBillTypeID"]) + "' SourceBillTypeID,'" + SqlText(dr["VendCustAddress"]) + "' VendCustAddress, ");
                       sbSql.Append(" '" + SqlText(dr["SowingStorerID"]) + "' SowingStorerID, ");
                       sbSql.Append(" '" + SqlText(dr["BoxSize"]) + "' BoxSize, ");
                       // Unquoted on purpose: SqlNumber returns either a number or the bare word
                       // NULL for blank or unparseable weights.
                       sbSql.Append(SqlNumber(dr["BoxWeight"]) + " BoxWeight ");
                   }

               }
               // Header values are read from Rows[0] after the loop. A table whose rows were all
               // filtered out still builds parameters, but an empty table throws here.
               ParameterInfo = new IDbDataParameter[7];
               ParameterInfo[0] = DataAccess.CreateInParam<string>("@Sql", DbType.String, 0, sbSql.ToString());
               ParameterInfo[1] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
               ParameterInfo[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang);
               ParameterInfo[3] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["CompanyID"].ToString());
               ParameterInfo[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["StockID"].ToString());
               ParameterInfo[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 100, dsParameter.Tables[0].Rows[0]["PersonnelID"].ToString());
               ParameterInfo[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter.Tables[0].Rows[0]["Operator"].ToString());
               return ParameterInfo;

           }
           #endregion;

           else return ParameterInfo;
      }
      #endregion


    }
}
