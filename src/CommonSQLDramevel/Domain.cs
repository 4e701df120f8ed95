using System;

namespace CommonSQLDramevel
{
    public struct T_NANIDO
    {

        /// <summary>
        /// 難度
        /// </summary>
        public int Nanido;
    }

    /// <summary>
    /// T_SHOPMASTERのColumn
    /// </summary>
    public struct T_SHOPMASTER_WEB
    {
        /// <summary>
        /// 予約可能範囲
        /// </summary>
        public System.DateTime ReservePossibleRange;

        /// <summary>
        /// 予約開始可能日
        /// </summary>
        public int ReserveStartPossibleDate;

        /// <summary>
        /// 予約開始可能時
        /// </summary>
        public int ReserveStartPossibleTime;

        /// <summary>
        /// 予約キャンセル開始可能日
        /// </summary>
        public int ReserveCancelStartPossibleDate;

        /// <summary>
        /// 予約キャンセル開始可能時
        /// </summary>
        public int ReserveCancelStartPossibleTime;

        /// <summary>
        /// 予約キャンセル開始可能フラグ
        /// </summary>
        public string ReserveCancelStartPossibleFlg;

        /// <summary>
        /// 開店時間
        /// </summary>
        public string OpenTime;

        /// <summary>
        /// 閉店時間
        /// </summary>
        public string CloseTime;

        /// <summary>
        /// WEB予約書込フラグ
        /// </summary>
        public string WebReserveFlg;
    }

    /// <summary>
    /// T_CUSTOMERのColumn
    /// </summary>
    public struct T_CUSTOMER
    {
        /// <summary>
        /// 顧客番号
        /// </summary>
        public string CustomerCode;

        /// <summary>
        /// 顧客名
        /// </summary>
        public string CustomerName;

        /// <summary>
        /// 顧客カナ
        /// </summary>
        public string CustomerKana;

        /// <summary>
        /// 初回来店日
        /// </summary>
        public Nullable<System.DateTime> FirstComeDate;

        /// <summary>
        /// 登録日
        /// </summary>
        public Nullable<System.DateTime> RegistDate;

        /// <summary>
        /// ベストフラグ
        /// </summary>
        public bool BestFlg;

        /// <summary>
        /// ベスト拒否フラグ
        /// </summary>
        public bool BestDenialFlg;

        /// <summary>
        /// ベスト脱退フラグ
        /// </summary>
        public bool BestWithdrawalFlg;

    }

    /// <summary>
    /// T_STAFFのColumn
    /// </summary>
    public struct T_STAFF
    {
        /// <summary>
        /// スタッフ名
        /// </summary>
        public string StaffName;

        /// <summary>
        /// スタッフ番号
        /// </summary>
        public string StaffNo;
    }

    /// <summary>
    /// T_MANAGEMENTのColumn
    /// </summary>
    public struct T_MANAGEMENT
    {
        /// <summary>
        /// 会員番号
        /// </summary>
        public string MemberNo;

        /// <summary>
        /// 新税率
        /// </summary>
        public float NewTaxRate;

        /// <summary>
        /// ポイント区分
        /// </summary>
        public string PointKbn;
    }

    /// <summary>
    /// T_APPOINTOMENT_LIST_COUNTのColumn
    /// </summary>
    public struct T_APPOINTOMENT_LIST_COUNT 
    {
        /// <summary>
        /// 登録日
        /// </summary>
        public System.Nullable<System.DateTime> AppointomentDay;

        /// <summary>
        /// 人数
        /// </summary>
        public int Count;
    }

    /// <summary>
    /// 予約情報
    /// </summary>
    public struct T_YOYAKU_INFO
    {
        /// <summary>
        /// 予約コード
        /// </summary>
        public string YoyakuCode;

        /// <summary>
        /// 予約日
        /// </summary>
        public string YoyakuDate;

        /// <summary>
        /// 予約時間
        /// </summary>
        public string YoyakuTime;

        /// <summary>
        /// 予約分数
        /// </summary>
        public int YoyakuFunsuu;

        /// <summary>
        /// 難度
        /// </summary>
        public int Nanido;

        /// <summary>
        /// 講師
        /// </summary>
        public string Kousi;

        /// <summary>
        /// 系統
        /// </summary>
        public string Keitou;

        /// <summary>
        /// 系統名
        /// </summary>
        public string LessonName;

    }

    /// <summary>
    /// T_SYSTEMMANAGEのColumn
    /// </summary>
    public struct T_SYSTEMMANAGE
    {
        /// <summary>
        /// 会社コード
        /// </summary>
        public string CompanyCode;

        /// <summary>
        /// Webチェック用実行時間
        /// </summary>
        public int WebYoyakuCheckTime;
    }

    public struct T_KEITOU
    {
        /// <summary>
        /// 系統名
        /// </summary>
        public string KeitouName;

    /// <summary>
        /// 系統コード
        /// </summary>
        public string KeitouCode;

    }

    /// <summary>
    /// T_CHARGE_INFOのColumn
    /// </summary>
    public struct T_TICKET_INFO
    {
        /// <summary>
        /// 回数券売上伝票コード
        /// </summary>
        public string TicketSaleSlipCode;

        /// <summary>
        /// 回数券券番
        /// </summary>
        public string TicketIssueNo;

        /// <summary>
        /// 回数券コード
        /// </summary>
        public string TicketCode;

        /// <summary>
        /// 回数券名
        /// </summary>
        public string TicketName;

        /// <summary>
        /// 使用明細パターンコード
        /// </summary>
        public string TicketPatternCode;

        /// <summary>
        /// 使用明細パターン名
        /// </summary>
        public string TicketPatternName;

        /// <summary>
        /// 購入数
        /// </summary>
        public decimal Purchase;

        /// <summary>
        /// 残数
        /// </summary>
        public decimal Remain;

        /// <summary>
        /// 復活数
        /// </summary>
        public decimal Recovery;

        /// <summary>
        /// 払戻数
        /// </summary>
        public decimal Refund;

        /// <summary>
        /// 有効期限
        /// </summary>
        public Nullable<System.DateTime> ExpirationDate;

        /// <summary>
        /// 金額
        /// </summary>
        public decimal Amount;

        /// <summary>
        /// 開始日
        /// </summary>
        public Nullable<System.DateTime> StartDate;

    }

}
