/*
 * Shared helpers for the AlraTia business classes. They wrap DataAccess for queries and
 * parameters, test strings, arrays, tables and data sets for emptiness, and quote text for direct
 * use in SQL. They also turn DataTable rows into INSERT statements and build a one-row error
 * DataSet. Callers such as the virtual pick delete run GetAllRowSaveSql output inside their own
 * transaction. So the column names of the source table must match the target table.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DBACCESS;
using System.Security.Cryptography;
using System.Data;

namespace AlraTia
{
  public class AlraTia_Base : Lgc_Bill_SubBase
  {
    /// <summary>
    /// Returns only the first table of the query's DataSet, or null when DataAccess gives no
    /// DataSet or one with no tables.
    /// </summary>
    public static DataTable ExecutQuery(string connString, string sql, IDbDataParameter[] dbParameters)
    {

      DataSet ds = DataAccess.ExecDataSetQuery(connString, sql, dbParameters);
      if (ds != null && ds.Tables.Count > 0)
      {
        return ds.Tables[0];
      }
      else
      {
        return null;
      }
    }

    /// <summary>
    /// The size is passed on only when the value is shorter than it. For example, size 20 with
    /// "ABC" gives 20, while size 3 with "ABC", or a null value, gives 0 and leaves sizing to
    /// DataAccess.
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

    public static System.Data.IDbDataParameter GetDBParamInt(string paramName, int value)
    {
      return DataAccess.CreateInParam(paramName, System.Data.DbType.Int32, 0, value);
    }



    public static System.Data.IDbDataParameter GetDBParamOutString(string paramName, string value)
    {
      // Used for in/out string parameters, so the size is fixed at 40 whatever the value's length.
      return DataAccess.CreateInOutParam(paramName, System.Data.DbType.String, 40, value);
    }

    //获取第一个列，第一行的值
    public static string GetCol0Row0(System.Data.DataSet ds)
    {
      try
      {
        // Any failure, such as a null DataSet or no tables, is caught and turned into null.
        return GetCol0Row0(ds.Tables[0]);
      }
      catch
      {
        return null;
      }
    }

    //获取第一个列，第一行的值
    public static string GetCol0Row0(System.Data.DataTable dt)
    {
      try
      {
        // Concatenating with "" turns a DBNull cell into an empty string. A missing row or column,
        // or a null table, raises an exception that the catch turns into null.
        return dt.Rows[0][0] + "";
      }
      catch
      {
        return null;
      }
    }

    //-------=====以下是公共方法==========----//
    public static bool isNull(string str)
    {
      // Whitespace-only text counts as empty, as null does.
      if (String.IsNullOrWhiteSpace(str))
      {
        return true;
      }
      else
        return false;
    }

    public static bool isNull(string[] arr)
    {
      if (arr == null || arr.Length == 0)
      {
        return true;
      }
      else
        return false;
    }

    public static bool isNull(System.Data.DataTable dt)
    {
      if (dt == null || dt.Rows.Count <= 0)
      {
        return true;
      }
      else
        return false;
    }

    public static bool isNull(System.Data.DataSet ds)
    {
      // Only the first table is checked. A DataSet whose first table has no rows counts as empty
      // even if later tables have rows.
      if (ds == null || ds.Tables.Count <= 0 || isNull(ds.Tables[0]))
      {
        return true;
      }
      else
        return false;
    }



    public static string SPF(string str)
    {
      return SqlParamFomat(str);
    }
    //格式化SQL文本值（降低SQL注入风险）
    public static string SqlParamFomat(string str)
    {
      // The result is a complete SQL string literal. O'Brien becomes 'O''Brien', quotes included.
      if (str != null)
      {
        //返回结果  
        string result;

        //"用两个单引号，替换一个单引号
        string tmp = str.Replace("'", "''");

        result = "'" + tmp + "'";
        return result;
      }
      else
      {
        // Null becomes the bare SQL keyword null, not a quoted string, so the caller must not add
        // quotes around it.
        return "null";
      }
    }
    public static string SF(string str)
    {
      return SqlParamFomatNoWrap(str);
    }
    /// <summary>
    /// Doubles quotes like SqlParamFomat but adds no outer quotes, for text placed inside quotes
    /// already written in a SQL template. Null gives an empty string.
    /// </summary>
    public static string SqlParamFomatNoWrap(string str)
    {
      if (str != null)
      {
        //"用两个单引号，替换一个单引号
        string tmp = str.Replace("'", "''");

        return tmp;
      }
      else
      {
        return "";
      }
    }


    /// <summary>
    /// 将table数据生成Insert Sql语句
    /// </summary>
    /// <param name="tableName">保存DataTable数据的数据库表名</param>
    /// <param name="dtData">数据源DataTable表</param>
    /// <returns></returns>
    public static List<string> GetAllRowSaveSql(string tableName, DataTable dtData)
    {
      List<string> aList = new List<string>();

      //table源数据对象
      foreach (DataRow dr in dtData.Rows)
      {
        // Deleted and Detached rows match no case, so they produce no statement. Every other row
        // produces exactly one INSERT.
        switch (dr.RowState)
        {
          case DataRowState.Unchanged:
          case DataRowState.Added:
          case DataRowState.Modified:
            bool isHaveLan_Field = false;
            aList.Add(CreateInsertSql(tableName, dr, dtData.Columns, isHaveLan_Field, null));
            break;
        }
      }

      return aList;
    }

    /// <summary>
    /// 创建插入数据库记录的SQL语句（INSERT INTO [Table]([Field],[Field]) VALUES([Value],[Value])）
    /// </summary>
    /// <param name="tableName">要插入的数据库表名</param>
    /// <param name="drData">数据源DataRow</param>
    /// <param name="dcColumnInfos">数据源DataTable结构信息DataColumns</param>
    private static string CreateInsertSql(string tableName, DataRow drData, DataColumnCollection dcColumnInfos, bool isHaveLan_Field, DataTable dtLanFieldDT)
    {
      StringBuilder sbInfo = new StringBuilder();//整体语句
      StringBuilder sbColumns = new StringBuilder();//插入结构域名
      StringBuilder sbValue = new StringBuilder();//插入值
      // The loop runs once because the count is fixed at 1, so each call yields a single
      // statement.
      int userDefinedCulture = 1;

      int lanTotal = userDefinedCulture;
      for (int lanIndex = 0; lanIndex < lanTotal; lanIndex++)
      {
        //加载所有结构field到“字段名”
        foreach (DataColumn columnInfo in dcColumnInfos)
        {
          //是只读属性的数据列跳过
          if (columnInfo.ExtendedProperties.ContainsKey("ReadOnly"))
          {
            continue;
          }

          // Columns flagged ReadOnly in ExtendedProperties were skipped above, so they appear in
          // neither the column list nor the value list, and the two lists stay aligned.
          sbColumns.Append(columnInfo.ColumnName + ", ");

          //确保日期值可以为空
          if ((columnInfo.DataType == typeof(DateTime) || columnInfo.DataType == typeof(decimal) || columnInfo.DataType == typeof(double)) && drData[columnInfo.ColumnName].ToString().Trim() == String.Empty)
            sbValue.Append("NULL, ");
          else
            sbValue.Append("N'" + drData[columnInfo.ColumnName].ToString().Replace("'", "’").Replace("'True'", "'1'").Replace("'False'", "'0'") + "', ");
        }
        // Trimming the trailing ", " turns "A, B, " into "A, B". The builders are cleared after
        // use so each pass starts empty.
        sbInfo.AppendFormat("Insert Into {0} ({1}) ", tableName, sbColumns.ToString().Trim().TrimEnd(',').Trim());
        sbInfo.AppendFormat("Values({0}) ", sbValue.ToString().Trim().TrimEnd(',').Trim());
        sbColumns.Clear();
        sbValue.Clear();
      }

      return sbInfo.ToString();
    }



    /// <summary>
    /// 返回一个错误消息，错误码，第一列名为：ErrorCode，第二列名为：ErrorMsg
    /// </summary>
    /// <param name="ErrorMsg">错误提示信息</param>
    /// <param name="ErrorCode">错误码</param>
    /// <returns></returns>
    public static DataSet ReturnErrorCodeAndMessage(string ErrorCode, string ErrorMsg)
    {
      // The columns are added without a type, so both hold strings. Callers read the result by the
      // column names ErrorCode and ErrorMsg.
      DataSet ds = new DataSet();
      DataTable dt = new DataTable();
      dt.Columns.Add("ErrorCode");
      dt.Columns.Add("ErrorMsg");

      DataRow dr = dt.NewRow();
      dr["ErrorCode"] = ErrorCode;
      dr["ErrorMsg"] = ErrorMsg;
      dt.Rows.Add(dr);

      ds.Tables.Add(dt);
      return ds;
    }
  }
}
