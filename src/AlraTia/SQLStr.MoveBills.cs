/*
 * Holds a SQL script template that turns one transfer request into a transfer bill. The bill
 * passes through outbound approval and then inbound approval. The script's final SELECT of 1 means
 * success, and -1 means a workflow step refused.
 */
using System;

namespace AlraTia
{
  partial class SQLStr
  {

    public static string CreateBillno = @"

DECLARE @BillTypeID VARCHAR(20)
DECLARE @BillNo VARCHAR(20)
DECLARE @CompanyID VARCHAR(10)
DECLARE @RetVal INT
DECLARE @UserCode VARCHAR(20)
DECLARE @Checker VARCHAR(20)
DECLARE @CheckDate VARCHAR(20)
DECLARE @OperateType INT
DECLARE @AuditBill TABLE (RetVal INT)

SELECT @CompanyID   = '{0}',
       @BillNo     = '{1}',
       @Checker   = '{2}'

  Declare @PriceDecimal int,@AmtDecimal int, @RoundMethod char(1)

  Select @AmtDecimal = Isnull(SysParaValue, '2') From Sys_ParameterDetail WHere CompanyID = @CompanyID And SysParaCode = 'C0005'
  		--小数舍入方法
Select @RoundMethod = Isnull(SysParaValue, '6') From Sys_ParameterDetail WHere CompanyID = @CompanyID And SysParaCode = 'C0007'

  SELECT @UserCode    = UserCode
  FROM Sys_User
  WHERE CompanyID = @CompanyID
        AND UserID = @Checker

  SET @CheckDate   = CONVERT(VARCHAR(20), GETDATE(), 20)
  SET @OperateType = 0
  SET @RetVal = 1
--产生调拨出库单 并生效

--产生调拨出库单时更新调拨申请单物流状态
UPDATE SD_Inv_MoveReqMaster
SET    WmsStatus = 15
WHERE  CompanyID = @CompanyID
AND    BillNo = @BillNo


			If Exists(Select Top 1 1 From SD_Inv_MoveMaster Where CompanyID = @CompanyID And SourceBillNo = @BillNo)
			BEGIN
            SELECT 1
			Return
			End			

DECLARE @NewBillNo_MovOut VARCHAR(40)  --新波次号

SET @BillTypeID = 'Inv_MovOut'

		--得到波次号
      Exec spSys_GetMaxBillNo @CompanyID,'SD_Inv_MoveMaster','BillNo','IM',@UserCode, @NewBillNo_MovOut Output

		Insert Into SD_Inv_MoveMaster(CompanyID, BillNo, ManualBillNo, BillTypeID, OutDate, InDate, OutStockID, InStockID, InBillStatus,   
			OutBillStatus, OutOperator, InChecker, InOperator, OutChecker, OutCheckDate, InCheckDate, InFinished, OutFinished, MoveType,   
			SourcebtID, SourceBillNo, OutQty, InQty, CardID, KindID, PersonnelID, MoveModeID, InRemark, OutRemark, InPrintDegree,   
			OutPrintDegree, InSignature, ModifyDTM, OutSignature, PathQty, PikeUpUserID, OutCheckUserID, InCheckUserID,  
      Province, City, Region, Address, LogisticsCompany, TransportMode, MoveLinkMan, 
          MoveTelephone )
		Select A.CompanyID, @NewBillNo_MovOut, A.ManualBillNo, 'Inv_MovOut' As BillTypeID, Convert(varchar(10),getdate(),120) As OutBillDate, Convert(varchar(10),getdate(),120) As InDate,  
			A.OutStockID, A.InStockID, 0, 0 As OutBillStatus, @Checker, '' As InChecker, '', '' As OutChecker, Null, Null, 0, 0,   
			--调拨类型（1：区调拨， 2：店调拨，3：出货, 4:回货)    
			(Case When B.StockType = 0 And C.StockType = 0 Then 1    
				When B.StockType = 1 And C.StockType = 1 Then 2    
				When B.StockType = 0 And C.StockType = 1 Then 3    
				Else 4 End) As MoveType,  
			'Inv_MovReq' As SourcebtID, A.BillNo As SourceBillNo, A.Qty As OutQty, 0, A.CardID, A.KindID, '' PersonnelID, A.MoveModeID, '', A.Remark, 0,  
			0, '', Getdate() ModifyDTM, '', 0 As PathQty, '' PikeUpUserID, '' As OutCheckUserID, '' As InCheckUserID,  
      A.Province, A.City, A.Region, A.Address, A.LogisticsCompany, A.TransportMode,A.LinkMan,A.Telephone 
				FROM SD_Inv_MoveReqMaster A 
				Inner Join Bas_Stock As B On B.CompanyID = A.CompanyID And A.OutStockID = B.StockID  
		        Inner Join Bas_Stock As C On C.CompanyID = A.CompanyID And A.InStockID = C.StockID 
				WHERE A.CompanyID = @CompanyID AND A.BillNo = @BillNo

      INSERT Into SD_Inv_MoveDetail(CompanyID, BillNo, Sequence, MaterialID, MaterialCode, MaterialShortName, SourceBillSequence, Price,   
			RetailPrice, OutQty, InQty, InAmount, OutAmount, PathQty, UnitID, ReasonID, InReasonID, ReqQty)	  
		Select A.CompanyID, @NewBillNo_MovOut, A.Sequence, A.MaterialID, A.MaterialCode, A.MaterialShortName, A.[Sequence] As SourceBillSequence, A.Price,  
			A.RetailPrice, A.Qty, 0, 0,dbo.fn_SD_Round(A.Qty * A.Price, @AmtDecimal, @RoundMethod) As OutAmount, 0, A.UnitID, A.ReasonID, '' As InReasonID, A.Qty	
			FROM dbo.SD_Inv_MoveReqDetail A WHERE A.CompanyID = @CompanyID AND A.BillNo = @BillNo 

    Insert Into SD_Inv_MoveSize(CompanyID, BillNo, Sequence, MaterialID, SizeID, OutQty, InQty, PathQty, IsAdjustDiffed, ReqQty)  
		Select @CompanyID, @NewBillNo_MovOut, [Sequence], MaterialID, SizeID, A.Qty As OutQty, 0 As InQty, 0 As PathQty, 0 As IsAdjustDiffed, 0 As ReqQty  
		FROM dbo.SD_Inv_MoveReqSize A
		WHERE A.CompanyID = @CompanyID AND A.BillNo = @BillNo

--产生调拨出库单

        IF EXISTS
             (SELECT TOP 1 1
              FROM   SD_Inv_MoveMaster
              WHERE  CompanyID = @CompanyID
              AND    BillNo = @NewBillNo_MovOut
              AND    OutBillStatus = 4)
          BEGIN
            SELECT 1
            RETURN
          END

        --1,更新单据状态
        UPDATE SD_Inv_MoveMaster
        SET    OutBillStatus = 4, OutCheckDate = @CheckDate, OutChecker = @Checker
        WHERE  CompanyID = @CompanyID
        AND    BillNo = @NewBillNo_MovOut

        --2,完成工作流
        EXEC spSD_InvMoveOutFinished_WF @RetVal OUTPUT, @CompanyID, @NewBillNo_MovOut, @BillTypeID, @OperateType, 'CN'

        IF @RetVal = 1
          BEGIN
            --添加审核状态
            EXEC spSys_AddAuditRecord @CompanyID, @NewBillNo_MovOut, 'SD_INV_MoveOut', @Checker, @CheckDate
          END
        ELSE
          BEGIN
			SELECT -1
            RETURN
          END

--产生调拨入库单
SET @BillTypeID = 'Inv_MovIn'

		Update A Set A.InQty = Isnull(A.OutQty,0), BillTypeID = @BillTypeID, InOperator = @Checker
		From SD_Inv_MoveMaster As A
		Where A.CompanyID = @CompanyID And A.BillNo = @NewBillNo_MovOut

		Update A Set A.InQty = Isnull(A.OutQty,0), A.InAmount = dbo.fn_SD_Round(Isnull(A.OutQty,0) * A.Price, @AmtDecimal, @RoundMethod)
		From SD_Inv_MoveDetail As A
		Where A.CompanyID = @CompanyID And A.BillNo = @NewBillNo_MovOut

		Update A Set A.InQty = Isnull(A.OutQty,0)
		From SD_Inv_MoveSize As A
		Where A.CompanyID = @CompanyID And A.BillNo = @NewBillNo_MovOut 

		--更新差异原因
		Update SD_Inv_MoveDetail Set InReasonID = '0000000000000001' Where CompanyID = @CompanyID And BillNo = @NewBillNo_MovOut And OutQty = InQty
		Update SD_Inv_MoveDetail Set InReasonID = '' Where CompanyID = @CompanyID And BillNo = @NewBillNo_MovOut And OutQty <> InQty

--调拨入库单生效

        IF EXISTS
             (SELECT TOP 1 1
              FROM   SD_Inv_MoveMaster
              WHERE  CompanyID = @CompanyID
              AND    BillNo = @NewBillNo_MovOut
              AND    InBillStatus = 4)
          BEGIN
            SELECT 1
            RETURN
          END

        DELETE FROM @AuditBill
        SET @RetVal = -1

        --1,进销存单据审核生效(工作流)
        INSERT INTO @AuditBill(RetVal)
        EXEC        spSD_AuditBill_WF @CompanyID, @NewBillNo_MovOut, @BillTypeID, @OperateType, @Checker, '', 'CN'

        SELECT @RetVal = RetVal FROM @AuditBill

        IF @RetVal = 1
          BEGIN
            --2,更新订单状态
            UPDATE SD_Inv_MoveMaster
            SET    InBillStatus = 4, InCheckDate = @CheckDate, InChecker = @Checker
            WHERE  CompanyID = @CompanyID
            AND    BillNo = @NewBillNo_MovOut

            --3,自动审核单据生效时写入审核记录
            EXEC spSys_AddAuditRecord @CompanyID, @NewBillNo_MovOut, 'Inv_MovIn', @Checker, @CheckDate

            --4,更新单据业务状态
            EXEC spSD_RewriteBusinessStatus @CompanyID, @NewBillNo_MovOut, @BillTypeID, 'CN'
          END
        ELSE
          BEGIN
            SELECT -1
            RETURN
          END

SELECT 1

"
    ;

  }
}
