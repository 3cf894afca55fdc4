/*
 * Holds a SQL template that lists positive stock per storage location in one stock. Results can be
 * narrowed by a storage-code prefix, a barcode prefix, or both, and each row carries the quantity
 * left after open pick tasks.
 */
namespace AlraTia
{
  partial class SQLStr
  {
    /// <summary>
    /// {0} company, {1} stock, {2} storage-code prefix, {3} barcode prefix. string.Format fills {2}
    /// and {3} twice, in the variables and in the LIKE patterns. When neither filter finds a match,
    /// the script returns no result set. A join is added only for a filter that was given, so a
    /// given filter with no matches yields no rows. UsedQty is StorerQty minus open pick quantity
    /// (Qty minus PickQty where OutStatus is 0). For example, 10 in stock with Qty 6 and PickQty 2
    /// gives 6. StorerCode shows as "code(parent)" when a parent code exists. The barcode join can
    /// repeat a row once per barcode.
    /// </summary>
    public static string StorerInvQuery = @"
DECLARE @CompanyID VARCHAR(20)
DECLARE @StockID VARCHAR(20)
DECLARE @StorerCode NVARCHAR(40)
DECLARE @BarCode NVARCHAR(40)
DECLARE @SqlInv VARCHAR(2000)

SELECT @CompanyID   = '{0}',
       @StockID     = '{1}',
       @StorerCode  = '{2}',
       @BarCode     = '{3}'

--临时表
IF OBJECT_ID('tempdb..#StorerID') IS NOT NULL
  DROP TABLE #StorerID

IF OBJECT_ID('tempdb..#MatSize') IS NOT NULL
  DROP TABLE #MatSize

IF OBJECT_ID('tempdb..#Wms_Inv_MaterialStorer') IS NOT NULL
  DROP TABLE #Wms_Inv_MaterialStorer

IF OBJECT_ID('tempdb..#InvAndUsed') IS NOT NULL
  DROP TABLE #InvAndUsed

CREATE TABLE #StorerID(
  CompanyID VARCHAR(20), StorerID VARCHAR(20))

CREATE TABLE #MatSize(
  MaterialID VARCHAR(20), SizeID VARCHAR(20))

CREATE TABLE #Wms_Inv_MaterialStorer(
  CompanyID VARCHAR(20), StockID VARCHAR(20), StorerID VARCHAR(20), MaterialID VARCHAR(20), SizeID VARCHAR(20), StorerQty INT)

IF @StorerCode > ''
  BEGIN
    INSERT INTO #StorerID(CompanyID, StorerID)
      SELECT CompanyID, StorerID
      FROM   Wms_Bas_Storer
      WHERE  CompanyID = @CompanyID
      AND    StockID = @StockID
      AND    StorerCode LIKE '{2}%'
  END

IF @BarCode > ''
  BEGIN
    INSERT INTO #MatSize(MaterialID, SizeID)
      SELECT DISTINCT MaterialID, SizeID
      FROM   SD_Mat_MaterialSize
      WHERE  BarCode LIKE '{3}%'
  END

IF NOT EXISTS (SELECT TOP 1 1 FROM #StorerID)
   AND NOT EXISTS (SELECT TOP 1 1 FROM #MatSize)
  BEGIN
    RETURN
  END

SET @SqlInv      = ' Insert Into #Wms_Inv_MaterialStorer (CompanyID, StockID, StorerID, MaterialID, SizeID, StorerQty) SELECT a.CompanyID, a.StockID, a.StorerID, a.MaterialID, a.SizeID, a.StorerQty FROM Wms_Inv_MaterialStorer a With(NOLOCK) '

IF @StorerCode > ''
  BEGIN
    SET @SqlInv = @SqlInv + ' INNER JOIN #StorerID b ON a.CompanyID = b.CompanyID AND a.StorerID = b.StorerID '
  END

IF @BarCode > ''
  BEGIN
    SET @SqlInv = @SqlInv + ' INNER JOIN #MatSize c ON a.MaterialID = c.MaterialID AND a.SizeID = c.SizeID '
  END

SET @SqlInv      = @SqlInv + ' WHERE  a.CompanyID = ''' + @CompanyID + ''' AND a.StockID = ''' + @StockID + ''' And a.StorerQty > 0 '

EXEC(@SqlInv)

SELECT a.*,a.StorerQty - isnull(g.Qty, 0) UsedQty
INTO   #InvAndUsed
FROM   #Wms_Inv_MaterialStorer a
       LEFT JOIN (SELECT   ExpStorerID, MaterialID, SizeID, SUM(Qty) - SUM(PickQty) Qty
                  FROM     Wms_PickTaskPickDetail
                  WHERE    CompanyID = @CompanyID
                  AND      OutStatus = 0
                  GROUP BY ExpStorerID, MaterialID, SizeID) g
         ON a.StorerID = g.ExpStorerID
         AND a.MaterialID = g.MaterialID
         AND a.SizeID = g.SizeID

SELECT a.*, CASE WHEN b.ParentStorerCode > '' THEN b.StorerCode + '(' + b.ParentStorerCode + ')' ELSE b.StorerCode END StorerCode,
       c.MaterialCode, c.MaterialShortName,
       d.CardName, e.SizeName,
       f.BarCode
FROM   #InvAndUsed a
       INNER JOIN vwWMS_StorerInfo b
         ON a.CompanyID = b.CompanyID
         AND a.StorerID = b.StorerID
       LEFT JOIN SD_Mat_Material c ON a.MaterialID = c.MaterialID
       LEFT JOIN SD_Mat_Size e ON a.SizeID = e.SizeID
       LEFT JOIN SD_Mat_Card d ON c.CardID = d.CardID
       LEFT JOIN SD_Mat_MaterialSize f
         ON a.MaterialID = f.MaterialID
         AND a.SizeID = f.SizeID
";
  }
}
